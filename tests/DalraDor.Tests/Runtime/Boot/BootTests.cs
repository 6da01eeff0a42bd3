using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DalraDor.Config;
using DalraDor.File;
using DalraDor.Host;
using DalraDor.Module;
using DalraDor.Module.DalraDor2;
using DalraDor.Module.FeScript;
using UnityEngine;
using UnityEngine.InputSystem;
using DalraDor.Tests.Runtime.Config;
using Xunit;

namespace DalraDor.Tests.Runtime.Boot
{
	/// <summary>The start through the host's loop, on a copy of sample/ in temp.</summary>
	public sealed class BootTests : SampleGame
	{
		[Fact]
		public void EngineBootsOnTheSample()
		{
			GameHost.Build(game);
			GameHost.Run(3);

			Assert.True(DalraDor.Instance.isModuleInitialized);
			// Packages opened and the folder table read: a tagged read finds the scene under the data root.
			Assert.NotNull(FileManager.Instance.ReadString("SCENE", "s01"));
			var config = ConfigData.Instance;
			Assert.Equal(("Sample", 1280, 5000), (config.GameInformation.Title, config.SystemSetting.ScreenWidth, config.SaveInfo.QuickSaveNo));
			Assert.Equal(Path.Combine(game, "savedata").Replace('\\', '/'), config.SaveFolder);
			Assert.True(Directory.Exists(config.SaveFolder));
			var sets = LayerSetManager.Instance;
			Assert.All(new object[] { sets.DefaultVisual2DLayerSet, sets.DefaultVisual3DLayerSet, sets.DefaultNovelLayerSet, sets.DefaultUILayerSet, sets.DefaultFesLayerSet }, Assert.NotNull);
			Assert.All(new object[] { ModuleManager.Instance.GetModule<ModuleDalraDor2>(), ModuleManager.Instance.GetModule<ModuleFeScript>() }, Assert.NotNull);
			// vram.xml gives the areas (without it the game area would be 3072x2560).
			Assert.Equal(new Vector2Int(1280, 720), VramManager.Instance["game"].VramSize);
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void ScriptFlowStartsTheSceneAndItsFirstMessageReachesTheWindow()
		{
			GameHost.Build(game);
			// Images and sounds load on worker threads, so the frame the message shows in varies a little.
			for (int f = 0; f < 300 && ((ScriptFlow.Instance.MainTask as TaskFeScript)?.fesPlayer.ChildScriptTask as TaskCs2Scene)?.GetPlayer().GetCs2Data().messageWindow.currentMessage is null or ""; f++)
				PlayerLoop.RunFrame();

			var title = Assert.IsType<TaskFeScript>(ScriptFlow.Instance.MainTask);
			var scene = Assert.IsType<TaskCs2Scene>(title.fesPlayer.ChildScriptTask);
			var window = scene.GetPlayer().GetCs2Data().messageWindow;
			Assert.Equal("はじめまして。これが最初のメッセージです。", window.currentMessage);
			Assert.Equal(window.currentMessage, GlobalData.Instance.stringVariable.GetVariable(1000));
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void QuitRequestEndsTheLoopWithTheSystemDataSaved()
		{
			GameHost.Build(game);
			var input = new Dictionary<int, List<Action>>();
			// A click anywhere on the screen hits the scene button (here near a corner).
			for (int f = 30; f < 600; f += 30) GameHost.QueueClick(input, f, new Vector2(100, 650));

			// The scene ends with title, the title screen exits with 0 and ScriptFlow quits.
			int frames = GameHost.Run(600, input);
			Assert.True(PlayerLoop.IsQuitting && frames < 600);
			Assert.Contains("\"WindowWidth\":1280", Saved("GraphicConfig.json"));
			Assert.Empty(PlayerLoop.Errors);
		}

		// The develop scene select hands the chosen label to ScriptFlow, whose title FES starts it at _SCENE_SELECT_.
		[Fact]
		public void SceneSelectStartsTheChosenSceneUnderTheTitleScript()
		{
			Write("scene/s02.txt", "#s02\n\t二つ目\n");
			GameHost.Build(game);
			string Message() => ((ScriptFlow.Instance.MainTask as TaskFeScript)?.fesPlayer.ChildScriptTask as TaskCs2Scene)?.GetPlayer().GetCs2Data().messageWindow.currentMessage;
			NextMessage();
			Tests.Runtime.Cs2.Cs2Engine.Press(Key.S);
			var view = DalraDor.Instance.SceneSelectObject.GetComponent<SceneSelectView>();
			for (int i = view.Contents.FindIndex(c => c.Text == "s02"); i > 0; i--) Tests.Runtime.Cs2.Cs2Engine.Press(Key.DownArrow);
			Tests.Runtime.Cs2.Cs2Engine.Press(Key.Enter);
			for (int f = 0; f < 300 && Message() != "二つ目"; f++) PlayerLoop.RunFrame();
			Assert.Equal("二つ目", Message());
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void ReturnTitleFromTheConfigScreenBootsTheTitleAgainWithVariable513()
		{
			Write("fes/config.txt", "#START\n\treturntitle\n\texit 0\n");
			Write("fes/title.txt", System.IO.File.ReadAllText(Path.Combine(game, "DalraDor", "fes", "title.txt")).Replace("#START\n", "#START\n\t#601 = #601 + 1\n\t#602 = #513\n"));
			GameHost.Build(game);
			NextMessage();
			var first = ScriptFlow.Instance.MainTask;

			Tests.Runtime.Cs2.Cs2Engine.Press(Key.Escape);
			Host.GameHost.Run(60);
			// The title script ran twice, the second time with #513 = 1 (ScriptFlow sets it for a return to the title).
			Assert.NotSame(first, ScriptFlow.Instance.MainTask);
			var vars = GlobalData.Instance.globalVariableSet.intVariable;
			Assert.Equal((2, 1), (vars[601], vars[602]));
			Assert.Empty(PlayerLoop.Errors);
		}

		// The ended Lua main task leaves the "Flow" group, so main loads again (#513 = 1) and its exit quits the game.
		[Fact]
		public void ReturnTitleFromAnFesUnderALuaMainScriptRunsMainAgain()
		{
			Write("config/BootScript.json", "{ \"main\": \"lua\" }");
			Write("lua/main.lua", "function Start()\n cs.log('main #513=' .. cs.getFlag(513))\n if cs.getFlag(513) == 1 then cs.exit(0) else cs.load('rt', 'fes') end\n"
				+ " while true do cs.waitFrame(1) end\nend\n");
			Write("fes/rt.txt", "#START\n\treturntitle\n\tgoto IDLE\n#IDLE\n\twait 60\n");
			GameHost.Build(game);
			int frames = GameHost.Run(60);
			Assert.True(PlayerLoop.IsQuitting && frames < 60);
			Assert.Contains("\"main #513=1\"", log.ToString());
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void DataFolderWithoutFolderTableFailsAtStart()
		{
			System.IO.File.Delete(Path.Combine(game, "DalraDor", "config", "folder.json"));
			GameHost.Build(game);
			GameHost.Run(3);

			// folder.json is required: the first tagged lookup (localisation, right after the file system) throws in Start.
			Assert.False(FileManager.Instance.IsEnable);
			Assert.Contains(PlayerLoop.Errors, e => e is NullReferenceException && e.StackTrace.Contains("DalraDor.Start"));
			Assert.False(DalraDor.Instance.isModuleInitialized);
			Assert.Null(ScriptFlow.Instance.MainTask);
		}
	}
}
