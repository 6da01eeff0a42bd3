using DalraDor.Host;
using DalraDor.Script;
using DalraDor.Tests.Runtime.Config;
using DalraDor.Value;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Lua
{
	/// <summary>A Lua flow script started by BootScript.json, calling the C# API registered as <c>cs</c>.</summary>
	public sealed class LuaBridgeTests : SampleGame
	{
		[Fact]
		public void BootedLuaScriptSetsFlagsThroughCsWaitsAndExits()
		{
			Write("config/BootScript.json", "{ \"bridge\": \"lua\" }");
			Write("lua/bridge.lua", "function Start()\n cs.setFlag(100, 7)\n cs.setStrflag(100, 'from lua')\n cs.waitFrame(2)\n cs.setFlag(101, cs.getFlag(100) + 1)\n cs.exit(3)\nend\n");
			GameHost.Build(game);
			LuaTask task = null;
			int frames = 0;
			while (task == null && frames++ < 20) { GameHost.Run(1); task = ScriptFlow.Instance.MainTask as LuaTask; }
			Assert.NotNull(task);
			var data = VariableData.Instance.Data;
			Assert.Equal((7, 0, "from lua"), (data.IntVariable[100], data.IntVariable[101], data.StrVariable[100]));

			// The wait resumes in LuaManager's update; the exit code ends the main task and ScriptFlow quits the game.
			int run = GameHost.Run(20);
			Assert.Equal((8, 3), (data.IntVariable[101], task.ExitCode));
			Assert.True(PlayerLoop.IsQuitting && run < 20);
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
