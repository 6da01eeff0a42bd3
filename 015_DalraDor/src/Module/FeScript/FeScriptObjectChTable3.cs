/*
 * Image object whose file name comes from a CharacterModeTable, looked up with an array of ids.
 * The TABLE parameter names the table file, which Initialize loads after the base setup, so
 * GetMax, LoadImage and GetFilename depend on Initialize having run. SetBaseOpt passes an option
 * string to the table.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectChTable3 : FeScriptObjectDifImage
	{
		private string tableFile = "";
		private CharacterModeTable chTable = new CharacterModeTable();
		private string baseOpt = "";

		public FeScriptObjectChTable3(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.CHTABLE3;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			for (int i = 0; i < head.Count && i < param.Count; i++)
			{
				if (head[i] == InitializeHead.TABLE)
				{
					// If TABLE appears more than once, the last entry wins.
					tableFile = param[i].paramString;
				}
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			chTable.LoadTable(tableFile);
		}

		public int GetMax(int[] ids)
		{
			return chTable.GetCount(ids);
		}

		public void LoadImage(int[] ids)
		{
			// When the lookup fails, nothing is loaded and the current image stays.
			if (chTable.Get(out var fileName, ids))
			{
				// The table name is passed unconverted, as GetFilename returns it: ChangeID converts
				// it, and a language macro in it makes a language change reload the image.
				LoadImage(fileName);
			}
		}

		public string GetFilename(int[] ids)
		{
			if (chTable.Get(out var fileName, ids))
			{
				return fileName;
			}
			// An empty string signals that no table entry matched.
			return "";
		}

		public void SetBaseOpt(string opt)
		{
			// Null is turned into "" so the table always receives a string.
			if (string.IsNullOrEmpty(opt))
			{
				opt = "";
			}
			baseOpt = opt;
			chTable.SetBaseOption(baseOpt);
		}

		public override void Sleep()
		{
			base.Sleep();
		}

		public override void Resume()
		{
			base.Resume();
		}
	}
}
