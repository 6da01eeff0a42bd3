/*
 * Event data for Lua that carries a button ID and a cancel flag; isPress is always true.
 */
using DalraDor.Script;
using MoonSharp.Interpreter;

namespace DalraDor.UI
{
	[MoonSharpUserData]
	public class LuaButtonEvent : ILuaEvent
	{
		public int buttonID { get; set; }

		public bool cancel { get; set; }

		public bool isPress { get; } = true;
	}
}
