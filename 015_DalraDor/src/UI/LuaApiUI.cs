/*
 * A Lua-visible object that only holds the UI it was created for.
 */
using DalraDor.Script;
using UnityEngine;
using MoonSharp.Interpreter;
using DalraDor.Sound;
using DalraDor.Utility;

namespace DalraDor.UI
{
	[MoonSharpUserData]
	public class LuaApiUI
	{
		public ILuaUI ParentUI { get; private set; }

		public LuaApiUI(ILuaUI ui)
		{
			ParentUI = ui;
		}
	}
}
