/*
 * Runs a script as a task by owning a FeScriptPlayer built from the task's label blocks in
 * Initialize and forwarding the task lifecycle to it. Each update advances the player by the frame
 * time, EndTask disposes it, sleep and resume are mirrored, and language changes are passed on.
 * Members without a null check assume Initialize has already run.
 */
using Cysharp.Threading.Tasks;
using DalraDor.File;
using DalraDor.Utility;
using DalraDor.Script;

namespace DalraDor.Module.FeScript
{
	public class TaskFeScript : ScriptTask
	{
		//-------------------------------------------------------------------
		//	プロパティ参照
		//-------------------------------------------------------------------
		public FeScriptPlayer	fesPlayer { get; private set; }

		//-------------------------------------------------------------------
		//	提供機能
		//-------------------------------------------------------------------
		public TaskFeScript()
		{
		}
		/// <summary>
		/// Returns a fresh instance rather than a copy, so the new task has no player until its own
		/// Initialize runs.
		/// </summary>
		public override ScriptTask CreateTask()
		{
			return new TaskFeScript();
		}

		protected override void Initialize()
		{
			base.Initialize();
			// The player receives this task as its owner along with the label blocks.
			fesPlayer = new FeScriptPlayer(LabelBlocks, this);
		}

		public override void EndTask()
		{
			// The player is disposed before the base task ends.
			fesPlayer.Dispose();
			base.EndTask();
		}
		//-------------------------------------------------------------------
		//	更新
		//-------------------------------------------------------------------
		public override void OnUpdate(float deltaTime)
		{
			fesPlayer.Play(deltaTime, false);
		}

		public void ChangeSceneTask(ScriptTask task)
		{
			if (fesPlayer != null) fesPlayer.ChangeSceneTask(task);
		}
		public void ClearExitCode()
		{
			ExitCode = -1;
		}

		//-------------------------------------------------------------------
		public override void Sleep()
		{
			// The IsSleep guard turns a repeated Sleep or Resume into a no-op, so the player is
			// not paused or resumed twice in a row by this task.
			if (!IsSleep)
			{
				base.Sleep();
				if (fesPlayer != null) fesPlayer.Sleep();
			}
		}
		public override void Resume()
		{
			if (IsSleep)
			{
				base.Resume();
				if (fesPlayer != null) fesPlayer.Resume();
			}
		}
		public override bool OnLoadData(SaveBuffer saveBuffer)
		{
			// Only the saved parent names and script position are read into the base fields, and
			// the method always reports success.
			saveParentModelName = saveBuffer.GetString("parentModel");
			saveParentTaskName = saveBuffer.GetString("parentTask");
			saveCurrentLabel = saveBuffer.GetString("currentLabel");
			saveCurrentLine = saveBuffer.GetInt("currentLine");
			return true;
		}
		public override void OnChangeLanguage()
		{
			fesPlayer.ChangeLanguage();
		}
	}
}
