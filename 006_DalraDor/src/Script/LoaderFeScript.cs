/*
 * Loader for files tagged FESCRIPT. It returns each file as a WritableTextFile so later stages can
 * rewrite lines in place, or null when ReadFile returns null.
 */
using DalraDor.File;

namespace DalraDor.Script
{
	public class LoaderFeScript : ScriptLoader
	{
		protected override void Initialize()
		{
			FileTag = new FileTag("FESCRIPT", "");
			LabelManager = new LabelManager(FileTag);
		}

		// ファイルをロードしてTextFileを返します
		public override TextFile LoadText(string fileName)
		{
			string rowText = FileTag.ReadFile(fileName);
			if (rowText == null)
				return null;

			TextFile textFile = new TextFile(fileName, rowText);
			return new WritableTextFile(textFile);
		}

		public void Reset()
		{
			LabelManager = new LabelManager(FileTag);
		}
	}
}
