/*
 * Base macro stage: Expand(sourceText) wraps the source in a MacroExpandedText, runs the
 * overridable Expand, and adds a generic error if that fails without recording one. The default
 * Expand passes every line through as plain text.
 */
namespace DalraDor.Script
{
	public class Macro : CompilerBase
	{
		public MacroExpandedText ExpandedText { get; protected set; }

		public string Name { get; protected set; } = null;

		public Macro()
		{
		}



		public MacroExpandedText Expand(IncludedSourceText sourceText)
		{
			SourceText = sourceText;
			ExpandedText = new MacroExpandedText(sourceText);
			ClearError();

			if (!Expand())
			{
				if (ErrorCount == 0)
				{
					// 何かエラーが出たら全部取る
					AddError("未定義のエラーが発生しました");
				}
			}

			SourceText = null;

			return ExpandedText;
		}


		protected virtual bool Expand()
		{
			ExpandedText.AddPlainText(0, SourceText.TextCount);

			return true;
		}
	}
}
