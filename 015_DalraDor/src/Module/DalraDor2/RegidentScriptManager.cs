/*
 * Builds one RegidentScript per configured regident entry that has a non-empty script name,
 * keeping config order. Boot, Exit, Load and Jump are passed on to every entry, while Command
 * targets one entry by index. Dispose only exits the scripts.
 */
using System;
using System.Collections.Generic;
using DalraDor.Module.DalraDor2;
using DalraDor.Config;

namespace DalraDor.Module.DalraDor2
{
	public class RegidentScriptManager
	{
		Cs2Data cs2Data;
		Cs2Player cs2Player;

		List<RegidentScript> scriptList = new List<RegidentScript>();

		public RegidentScriptManager(Cs2Data data)
		{
			cs2Data = data;
			cs2Player = cs2Data.cs2Player;

			if (ConfigData.Instance.GameSetting != null && ConfigData.Instance.GameSetting.regident != null)
			{
				foreach (var r in ConfigData.Instance.GameSetting.regident)
				{
					// Entries with no script are skipped.
					if (!string.IsNullOrEmpty(r.script))
					{
						var s = new RegidentScript(cs2Data, r);
						scriptList.Add(s);
					}
				}
			}
		}

		public void Dispose()
		{
			Exit();
		}

		public void Boot()
		{
			foreach (var c in scriptList)
			{
				c?.BootScript();
			}
		}

		public void Exit()
		{
			foreach (var c in scriptList)
			{
				c?.ExitScript();
			}
		}

		public void Command(int index, string[] param)
		{
			// The index is a position in this list. Because empty entries are skipped, it can
			// differ from the entry's position in the config.
			if (index < scriptList.Count)
			{
				scriptList[index]?.Command(param);
			}
		}

		public void Load()
		{
			foreach (var c in scriptList)
			{
				c?.Load();
			}
		}

		public void Jump()
		{
			foreach (var c in scriptList)
			{
				c?.Jump();
			}
		}
	}
}
