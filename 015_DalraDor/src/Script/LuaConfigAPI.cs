/*
 * Read-only view of the effect settings for Lua: ConfigData.Instance is taken at construction and
 * each property reads Config.Effect anew, so scripts see changes made to the live settings.
 */
using DalraDor;
using MoonSharp.Interpreter;


namespace DalraDor.Script
{
	using Config;

	[MoonSharpUserData]
	public class LuaConfigAPI
	{
		private readonly ConfigData Config;
		private EffectConfig effectConfig => Config.Effect;

		public bool isCursorAutoMove => effectConfig.CursorAutoMove;
		public bool isCursorAutoHide => effectConfig.CursorAutoHide;
		public double cursorAutoHideTime => effectConfig.CursorAutoHideTime;
		
		public bool isSkipScreenEffect => effectConfig.SkipScreenEffect;
		public bool isDramaticMode => effectConfig.EnableDramaticMode;

		public LuaConfigAPI()
		{
			Config = ConfigData.Instance;
		}
	}
}
