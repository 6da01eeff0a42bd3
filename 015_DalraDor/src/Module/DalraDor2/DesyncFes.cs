/*
 * Runs at most one extra script task alongside the main player's task. Boot loads the script,
 * parents it to the player's task and starts its player. Update must be polled so that a finished
 * task is ended and released. Until that happens, further Boot calls are refused. Initialize ends
 * any running task and resets all fields, and it must run first because Boot reads cs2Data.
 */
using DalraDor.File;
using DalraDor.Script;
using static DalraDor.SystemData;
using DalraDor.Module.FeScript;
using static DalraDor.Module.ModuleFeScript;

namespace DalraDor.Module.DalraDor2
{
	public class DesyncFes
	{
		string script;
		ScriptTask task;
		bool save;
		ReferenceVram refVram;
		Cs2Data cs2Data;

		int[] prm = new int[16];

		public void Initialize(Cs2Data cs2)
		{
			script = "";
			// Ending the task before dropping the reference means re-initializing never leaves the
			// previous script running unowned.
			if (task != null)
			{
				TaskFeScript tfs = task as TaskFeScript;
				if (tfs != null)
					tfs.EndTask();
			}
			task = null;
			save = false;
			refVram = ReferenceVram.Game;
			for (int i = 0; i < prm.Length; i++)
				prm[i] = 0;
			cs2Data = cs2;
		}

		public bool Boot(string script, bool save, ReferenceVram vram, int[] prm)
		{
			// A second Boot while a task is held returns false without loading anything.
			if (task != null)
				return false;

			ScriptTask newTask = ModuleFeScript.FeScript.LoadScript(script, null);
			if (newTask != null)
			{
				newTask.SetParent(cs2Data.cs2Player.GetTask());
				TaskFeScript tfs = newTask as TaskFeScript;
				if (tfs != null)
				{
					tfs.fesPlayer.Initialize(vram, 1000);
					tfs.fesPlayer.SetInitializeVariable(prm);
					tfs.fesPlayer.Start();
					// ExitCode -1 means still running. A script that already finished during Start
					// is ended here, so Boot returns true while holding no task.
					if (tfs.ExitCode != -1)
					{
						tfs.EndTask();
						newTask = null;
					}
				}

				this.task = newTask;
				this.script = script;
				this.save = save;
				this.refVram = vram;
				return true;
			}
			else
			{
				global::DalraDor.DalraDor.Instance.Develop.WriteLine("DesyncFes起動エラー : " + script);
			}

			return false;
		}

		public void Update()
		{
			if (task != null)
			{
				if (task.ExitCode != -1)
				{
					task.EndTask();
					task = null;
				}
			}
		}

		public void Show(bool show)
		{
			if (task != null)
			{
				TaskFeScript tfs = task as TaskFeScript;
				if (tfs != null)
				{
					// The show flag reaches the script as a single int argument, 1 or 0.
					tfs.fesPlayer.CallHandler("_SYS_SHOW", null, 0, new int[] { (show ? 1 : 0) });
				}
			}
		}

		public void OnChangeLanguage()
		{
			if (task != null)
				task.ChangeLanguage();
		}
	}
}
