/*
 * Wraps one configured resident script. BootScript loads it once, parents it to the player's task
 * and starts its player. Command, Load and Jump then call the script's RS_COMMAND, RS_LOAD and
 * RS_JUMP handlers. Command first passes its arguments through global variables. Every call is
 * ignored until BootScript has run, and again after ExitScript.
 */
namespace DalraDor.Module.DalraDor2
{
	public class RegidentScript
	{
		string bootScript;
		int paramCount;
		int paramStringVariableStartNo;
		Cs2Player cs2Player;
		Cs2Data cs2Data;

		Script.ScriptTask scriptTask;
		FeScript.FeScriptPlayer fesPlayer;

		public RegidentScript(Cs2Data data, Config.GameSetting.Regident reg)
		{
			cs2Data = data;
			cs2Player = cs2Data.cs2Player;
			bootScript = reg.script;
			paramCount = reg.prmcnt;
			paramStringVariableStartNo = reg.prmstr;
		}

		public bool BootScript()
		{
			// Repeated boots reuse the running task.
			if (scriptTask != null)
				return true;

			scriptTask = ModuleFeScript.FeScript.LoadScript(bootScript, null);
			FeScript.TaskFeScript scriptTfs = scriptTask as FeScript.TaskFeScript;
			// Fails when the load produced no TaskFeScript, for example when LoadScript returns
			// null.
			if (scriptTfs == null)
				return false;

			scriptTask.SetParent(cs2Player.GetTask());

			fesPlayer = scriptTfs.fesPlayer;
			// The second argument is 100 above cs2Data.parentBgButtonPriority.
			fesPlayer.Initialize(SystemData.ReferenceVram.System, cs2Data.parentBgButtonPriority + 100);
			fesPlayer.Start();

			return true;
		}

		public void ExitScript()
		{
			if (scriptTask != null)
				scriptTask.EndTask();
			scriptTask = null;
		}

		public void Command(string[] param)
		{
			if (scriptTask != null)
			{
				if (param != null)
				{
					StringVariable sv = GlobalData.Instance.stringVariable;
					for (int i = 0; i < param.Length; i++)
						sv.SetVariable(paramStringVariableStartNo + i, param[i]);
					// paramCount is the int variable index that receives the count. For example,
					// three strings with prmstr 50 fill string variables 50, 51 and 52, and that
					// int variable gets 3.
					Value.VariableData.Instance.Data.IntVariable[paramCount] = param.Length;
				}
				else
				{
					Value.VariableData.Instance.Data.IntVariable[paramCount] = 0;
				}

				fesPlayer?.CallHandler("RS_COMMAND", null, 0, null);
			}
		}

		public void Load()
		{
			if (scriptTask != null)
				fesPlayer?.CallHandler("RS_LOAD", null, 0, null);
		}

		public void Jump()
		{
			if (scriptTask != null)
				fesPlayer?.CallHandler("RS_JUMP", null, 0, null);
		}
	}
}
