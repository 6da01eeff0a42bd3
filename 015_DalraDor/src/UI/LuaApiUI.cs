using DalraDor.Script;
using DalraDor.Touch;
using UnityEngine;
using MoonSharp.Interpreter;
using DalraDor.Sound;
using DalraDor.Utility;
using DalraDor.Event;

namespace DalraDor.UI
{
	/// <summary>
	/// Registered with MoonSharp so scripts can reach the owning UI through the "api" field.
	/// </summary>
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
