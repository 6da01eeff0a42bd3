/*
 * Image object that picks its picture from a background list table by row and column. It also
 * looks up a tone colour for the picture now shown, from a separate tone table. The list table
 * file comes from the TABLE parameter and is loaded in Initialize, so the row and column calls
 * depend on Initialize having run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	class FeScriptObjectBgTable2 : FeScriptObjectImage
	{
		private string tableFile = "";
		private string currentFile;

		BGListTable bgTable = new BGListTable();
		BGToneTable bgToneTable = new BGToneTable();

		public FeScriptObjectBgTable2(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.BGTABLE2;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			for (int i = 0; i < head.Count && i < param.Count; ++i)
			{
				switch (head[i])
				{
					case InitializeHead.TABLE:
						tableFile = param[i].paramString;
						break;
				}
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			// テーブル読み込み
			bgTable.LoadTable(tableFile);
		}

		public int GetMax()
		{
			return bgTable.GetMax();
		}

		public bool IsExist(int raw, int col)
		{
			return bgTable.GetFile(raw, col) != null ? true : false;
		}

		/// <summary>
		/// Loads the file at the cell when the table has one. currentFile then holds its localized
		/// name, which is the key GetCurrentTone uses, or null when the cell is empty.
		/// </summary>
		public void LoadImage(int raw, int col)
		{
			string file = bgTable.GetFile(raw, col);
			if (file != null)
			{
				LoadImage(file);
				file = LocalizePathManager.Instance.ConvertFileName(file);
			}
			currentFile = file;
		}


		public void LoadToneTable(string table)
		{
			bgToneTable.LoadTable(table);
		}

		public Color32 GetCurrentTone()
		{
			Color32 tone;
			bgToneTable.GetFromFile(currentFile, out tone);
			return tone;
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
