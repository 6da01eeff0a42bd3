/*
 * Read-only Lua wrapper around one InputStatus; each property forwards to the matching member of
 * the wrapped status when read.
 */
using DalraDor;
using DalraDor.Value;
using DalraDor.File;
using UnityEngine;
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
	using global::DalraDor.Input;

	[MoonSharpUserData]
	public class LuaInputState
	{
		InputStatus InputStatus;

		public bool isButton => InputStatus.IsButton;
		public bool isStick => InputStatus.IsStick;
		public bool now => InputStatus.Now();
		public bool old => InputStatus.Old();
		public bool down => InputStatus.Down();
		public bool up => InputStatus.Up();
		public bool press => InputStatus.Press();

		public LuaInputState( InputStatus inputStatus )
		{
			InputStatus = inputStatus;
		}
	}
}
