/*
 * Defines the scene script model, which allows label-based loading, and its setting, which names
 * it "DalraDorScene" and wires together the scene loader, the DalraDor preprocessor and macro, and
 * the scene flow.
 */
namespace DalraDor.Script
{
	/// <summary>
	/// シーン用ScriptModel
	/// </summary>
	public class ScriptModelCsScene : ScriptModel
	{
		public const string ScriptModelName = "DalraDorScene";

		public ScriptModelCsScene()
		{
			canLabelLoad = true;
		}
	}

	/// <summary>
	/// シーン用ScriptModelの設定
	/// </summary>
	public class ScriptSettingCsScene : ScriptModelSetting
	{
		public ScriptSettingCsScene()
		{
			Name = ScriptModelCsScene.ScriptModelName;
			Loader = new LoaderCsScene();
			PreProcess = new PreProcessDalraDor();
			Macro = new MacroDalraDor();
			Flow = new FlowCsScene();
		}

		public override ScriptModel CreateModel()
		{
			return new ScriptModelCsScene();
		}
	}
}
