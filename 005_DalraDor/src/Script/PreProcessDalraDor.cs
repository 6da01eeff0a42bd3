/*
 * Preprocessor that first includes the "&macro" file, when the loader can read it, ahead of the
 * normal include pass.
 */
using DalraDor.Value;

namespace DalraDor.Script
{
	public class PreProcessDalraDor : PreProcess
	{
		protected override bool ProcessFile()
		{
			// macro の読み込み
			string fileName = "&macro";
			TextFile file = scriptLoader.LoadText(fileName);
			if (file != null)
			{
				includedText.IncludeText(file, false);
			}

			return base.ProcessFile();
		}

		public PreProcessDalraDor()
		{
		}
	}
}
