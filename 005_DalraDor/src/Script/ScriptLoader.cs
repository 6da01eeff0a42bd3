/*
 * Abstract base that pairs a FileTag with a LabelManager, both set by subclasses in Initialize,
 * and forwards label queries and text loading to them.
 */
using System.Collections.Generic;

namespace DalraDor.Script
{
	public abstract class ScriptLoader : CompilerBase
	{
		public File.FileTag FileTag { get; protected set; }
		public LabelManager LabelManager { get; protected set; }

		public ScriptLoader()
		{
			// Initialize is virtual and called from the base constructor, so overrides run before
			// the derived constructor's body.
			Initialize();
		}

		protected virtual void Initialize()
		{
		}


		// ラベル情報を列挙
		public virtual bool EnumerateLabels()
		{
			return LabelManager.EnumerateLabels();
		}

		public virtual LabelInfo FindLabel(string labelName)
		{
			return LabelManager.FindLabel(labelName);
		}

		public IReadOnlyDictionary<string, LabelInfo> GetLabels()
		{
			return LabelManager.GetLabels();
		}


		// ファイル読み込み系

		public string GetFilePath(string fileName)
		{
			return FileTag.GetFilePath(fileName);
		}

		public virtual TextFile LoadText(string fileName)
		{
			// A file the tag cannot read gives null instead of a TextFile.
			string text = FileTag.ReadFile(fileName);
			if (text == null)
			{
				return null;
			}

			return new TextFile(fileName, text);
		}
	}
}
