/*
 * Script model for FeScript sources. The constructor builds one loader, preprocessor, macro stage
 * and flow, and keeps the setting in a field. ResetSetting later casts those same instances back
 * to their FeScript types and calls Reset on each. That clears the state the loader, preprocessor
 * and flow carry over from earlier loads.
 */
namespace DalraDor.Module.FeScript
{
	public class ScriptModelFeScript : DalraDor.Script.ScriptModel 
	{
		public const string ScriptModelName = "DalraDor2FeScript";

		#region private
		private DalraDor.Script.ScriptModelSetting scriptSetting;
		#endregion

		public ScriptModelFeScript()
		{
			scriptSetting = new DalraDor.Script.ScriptModelSetting()
			{
				Name       = ScriptModelName,
				Loader     = new DalraDor.Script.LoaderFeScript(),
				PreProcess = new DalraDor.Script.PreProcessFeScript(),
				Macro      = new DalraDor.Script.MacroFeScript(),
				Flow       = new DalraDor.Script.FlowFeScript(),
			};
			Setup(scriptSetting);
		}

		public void ResetSetting()
		{
			DalraDor.Script.LoaderFeScript loader = scriptSetting.Loader as DalraDor.Script.LoaderFeScript;
			DalraDor.Script.PreProcessFeScript preProcess = scriptSetting.PreProcess as DalraDor.Script.PreProcessFeScript;
			DalraDor.Script.MacroFeScript marcro = scriptSetting.Macro as DalraDor.Script.MacroFeScript;
			DalraDor.Script.FlowFeScript flow = scriptSetting.Flow as DalraDor.Script.FlowFeScript;

			loader.Reset();
			preProcess.Reset();
			marcro.Reset();
			flow.Reset();
		}
	}
}
