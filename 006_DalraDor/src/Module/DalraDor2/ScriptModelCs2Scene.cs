/*
 * Script model for scene scripts that pairs a scene loader and flow with the DalraDor preprocessor
 * and macro stages and creates tasks on request. It also carries one extra byte array through save
 * and load. OnSaveData writes that array under its own key after the base data. OnLoadData takes
 * it out and deletes the key before the base reads the buffer.
 */
using DalraDor.Script;
using DalraDor.File;

namespace DalraDor.Module.DalraDor2
{
	public class ScriptModelCs2Scene : DalraDor.Script.ScriptModel 
	{
		public const string ScriptModelName = "DalraDor2Scene";
		private const string strStepSaveData = "$step";

		public ScriptModelCs2Scene()
		{
			canLabelLoad = true;

			ScriptModelSetting scriptSetting = new ScriptModelSetting()
			{
				Name = ScriptModelName,
				Loader = new LoaderCsScene(),
				PreProcess = new PreProcessDalraDor(),
				Macro = new MacroDalraDor(),
				Flow = new FlowCsScene(),
			};
			Setup(scriptSetting);
		}

		public ScriptTask AddTask()
		{
			// Returns null when CreateTask yields no task. Otherwise the task is initialized with
			// this model and a null second argument, then added to ScriptTasks.
			ScriptTask newTask = CreateTask();
			if (newTask == null)
				return null;

			newTask.Initialize(this, null);
			AddScriptTask(newTask);

			return newTask;
		}

		public byte[] StepSaveData { private set; get; }

		public void SetStepSaveData(byte[] data)
		{
			StepSaveData = data.Copy();
		}

		public void BeforeSave()
		{
			foreach (ScriptTask task in ScriptTasks)
				task.Variable.SetBeforeLogValue();
		}

		public void AfterSave()
		{
			foreach (ScriptTask task in ScriptTasks)
				task.Variable.SetAfterLogValue();
		}

		public override void OnSaveData(SaveBuffer saveBuffer)
		{
			base.OnSaveData(saveBuffer);

			saveBuffer[strStepSaveData] = StepSaveData;
		}

		public override bool OnLoadData(SaveBuffer saveBuffer)
		{
			// Removing the key means base.OnLoadData gets the buffer without the step entry.
			StepSaveData = saveBuffer[strStepSaveData];
			saveBuffer.Remove(strStepSaveData);

			return base.OnLoadData(saveBuffer);
		}

		public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			base.OnDebugData(saveBuffer, text);

			text.Add("[ScriptModelCs2Scene]");
			byte[] stepData = saveBuffer[strStepSaveData];
		}

		public override bool OnAfterLoad()
		{
			return true;
		}
	}
}
