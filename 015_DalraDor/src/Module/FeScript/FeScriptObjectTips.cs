/*
 * Script object of type TIPS that wraps a Tips table. SetInitializeParam records the file named by
 * the FILE parameter, Initialize loads it when a name was given, and Get looks up an id and passes
 * the caller's list to the table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectTips : FeScriptObject
	{
		private string tableFile;

		private Tips tips = new Tips();

		public FeScriptObjectTips(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = FeScriptObject.ObjectType.TIPS;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			for (int i = 0; i < head.Count && i < param.Count; i++)
			{
				if (head[i] == FeScriptObject.InitializeHead.FILE)
				{
					tableFile = param[i].paramString;
				}
			}
		}

		public override void Initialize()
		{
			if (!string.IsNullOrEmpty(tableFile))
			{
				tips.LoadTable(tableFile);
			}
		}

		/// <summary>
		/// Both the result and what is put into node come from Tips.Get; if no FILE was given, the
		/// table was never loaded.
		/// </summary>
		public bool Get(int id, List<string> node)
		{
			return tips.Get(id, node);
		}
	}
}
