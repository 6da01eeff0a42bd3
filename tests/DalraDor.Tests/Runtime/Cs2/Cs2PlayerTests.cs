using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DalraDor.Config;
using DalraDor.Module;
using DalraDor.Module.DalraDor2;
using DalraDor.Module.FeScript;
using DalraDor.Script;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace DalraDor.Tests.Runtime.Cs2
{
	/// <summary>
	/// Boots the engine through the host, on a game folder in temp holding the CS2 scene of the tests. The
	/// engine singletons other tests made are set aside for the boot and put back afterwards.
	/// </summary>
	public sealed class Cs2Engine : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "cs2-" + Guid.NewGuid().ToString("N")[..8]);
		public Cs2Engine()
		{
			var dirs = new[] { ("CONFIG", "", "config"), ("SCENE", "txt", "scene"), ("FESCRIPT", "fes", "fes"), ("LOCALIZE", "txt", "loc"), ("", "", "etc") };
			Write("config/folder.json", "{\"dataTypes\":[" + string.Join(",", Array.ConvertAll(dirs, d => $"{{\"tag\":\"{d.Item1}\",\"ext\":\"{d.Item2}\",\"sub\":[{{\"prefix\":\"\",\"path\":\"{d.Item3}\"}}]}}")) + "]}");
			Write("config/module.yaml", "DalraDor2: {}\nFeScript: {}\n");
			Write("config/Language.json", "{\"DefaultID\":1,\"languages\":[{\"id\":1,\"code\":22,\"text\":\"jp\",\"prefix\":\"JP\"}]}");
			Write("config/vram.xml", "<document><vram><game><x>0</x><y>0</y><width>1280</width><height>720</height></game></vram></document>");
			Write("config/meswnd.xml", "<document><default><mes><script>meswnd</script></mes></default></document>");
			Write("loc/path_JP.txt", "a\n\tb\n");
			Write("fes/meswnd.fes", "#MAIN\n\twait 1\n");
			Write("fes/config.fes", "#START\n\tupdateconfig\n\texit 0\n");
			// s01.1: assignment, name and message; s01.2: the conditional jump; s02.1: message; s02.2: the end.
			Write("scene/s01.txt", "#s01\n\t#10 = 3\n太郎 「こんにちは」\n\tif (#10 == 3) next s02\n\t#11 = 1\n\t来ない\n#s02\n\t#12 = #10 * 2\n\t次の場面\n\ttitle\n");
			// s03: a call, then a call to a missing label; s04: two movies (no movie files: each ends at once).
			Write("scene/s03.txt", "#s03\n\tcall sub\n\t#13 = 1\n\tcall nosuch\n\t#14 = 1\n\t終わり\n\ttitle\n#sub\n\t#15 = 1\n\treturn\n");
			Write("scene/s04.txt", "#s04\n\tmovie ma\n\tmovie mb\n\t#16 = 1\n\t終わり\n\ttitle\n");
			// s05: three messages and the title, started by the FES kcs as its child; quick saves go to the slots of SaveConfig.
			Write("scene/s05.txt", "#s05\n\t一つ目\n\n\t二つ目\n\n\t三つ目\n\n\ttitle\n");
			Write("fes/kcs.fes", "#START\n\texeckcs s05\n\tgoto WAIT\n#WAIT\n\twait 1\n\tif _EXITCODE_!=-1 exit 0\n");
			// s06: one message, and the file ends (no title).
			Write("scene/s06.txt", "#s06\n\t最後\n");
			// s07: a message with a string-variable marker that has no number, and one that has.
			Write("scene/s07.txt", "#s07\n\t$strと$str1\n\ttitle\n");
			Write("config/SaveConfig.json", "{\"SavePath\":\"%APP%/savedata\",\"ThumbnailWidth\":32,\"ThumbnailHeight\":18,\"QuickSaveNo\":5000,\"QuickSaveCount\":10}");

			EngineReset.Fresh();
			Host.GameHost.Build(root);
			for (int i = 0; i < 3 && !DalraDor.Instance.isModuleInitialized; i++) PlayerLoop.RunFrame();
			Assert.True(DalraDor.Instance.isModuleInitialized, string.Join("\n", PlayerLoop.Errors));
		}

		void Write(string name, string text)
		{
			var path = Path.Combine(root, "DalraDor", name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllText(path, text);
		}

		/// <summary>Ends the scene of the last test and starts the scene at the label.</summary>
		public TaskCs2Scene Start(string label)
		{
			var last = ModuleDalraDor2.DalraDor2.cs2Player;
			last?.Quit();
			last?.Dispose();
			var task = (TaskCs2Scene)ModuleDalraDor2.DalraDor2.LoadScene(label);
			task.GetPlayer().StartScript(null);
			return task;
		}

		/// <summary>Presses the key for one frame (Enter is decide); the player sees it on the frame after.</summary>
		public static void Press(Key key = Key.Enter)
		{
			Keyboard.current.Press(key);
			Host.GameHost.Run(1);
			Keyboard.current.Release(key);
			Host.GameHost.Run(2);
		}

		public void Dispose()
		{
			EngineReset.Fresh();
			try { Directory.Delete(root, true); } catch (IOException) { }
		}
	}

	public class Cs2PlayerTests : IClassFixture<Cs2Engine>
	{
		readonly Cs2Engine engine;
		public Cs2PlayerTests(Cs2Engine engine) { this.engine = engine; }

		static int Var(int no) => GlobalData.Instance.globalVariableSet.intVariable[no];

		[Fact]
		public void SceneShowsTextSetsVariablesJumpsOnTheConditionAndEnds()
		{
			var task = engine.Start("s01");
			var player = task.GetPlayer();
			Host.GameHost.Run(3);
			// The first step waits for input with the name and the message shown.
			Assert.True(player.novelCommand.IsInputWait);
			Assert.Equal((1, "太郎", "「こんにちは」"), (player.GetCurrentStepNo(), player.CurrentName, player.GetCs2Data().messageWindow.currentMessage));
			Assert.Equal(3, Var(10));
			Host.GameHost.Run(3);
			Assert.Equal(1, player.GetCurrentStepNo());

			// Decide runs the condition: next loads s02 in a new task whose player takes over the scene data.
			Cs2Engine.Press();
			Host.GameHost.Run(2);
			var next = ModuleDalraDor2.DalraDor2.cs2Player;
			Assert.NotSame(player, next);
			Assert.True(task.IsEnd);
			Assert.Same(player.GetCs2Data(), next.GetCs2Data());
			Assert.Equal((1, "次の場面", 6, 0), (next.GetCurrentStepNo(), next.GetCs2Data().messageWindow.currentMessage, Var(12), Var(11)));

			// The last step's title ends the task with an exit code for its parent.
			Cs2Engine.Press();
			Assert.True(next.isQuit);
			Assert.Equal((2, 0), (next.GetCurrentStepNo(), next.GetTask().ExitCode));
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void SkipModeReachesTheEndWithoutInput()
		{
			// Skip stops at unread text unless the config allows it (the config is the engine's own).
			ConfigData.Instance.Text.EnableSkipUnreadMessage = true;
			engine.Start("s01").GetPlayer().ChangePlayMode(Cs2Player.PlayMode.Skip);
			Host.GameHost.Run(10);
			// The mode is kept in the scene data, so it carries on through the jump to s02.
			var last = ModuleDalraDor2.DalraDor2.cs2Player;
			Assert.True(last.isQuit);
			Assert.Equal((2, 6, 0), (last.GetCurrentStepNo(), Var(12), Var(11)));
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void JumpToAMissingStepIsRefusedAndAnExistingOneIsReached()
		{
			var task = engine.Start("s02");
			Host.GameHost.Run(3);
			Assert.False(task.JumpLabel("s02.9"));
			Assert.Equal(Cs2FlowManager.Flow.Scene, task.GetPlayer().flowManager.GetCurrentFlow());
			Assert.Equal(1, task.GetPlayer().GetCurrentStepNo());

			Assert.True(task.JumpLabel("s02.2"));
			Assert.Equal(Cs2FlowManager.Flow.LabelJump, task.GetPlayer().flowManager.GetCurrentFlow());
			Host.GameHost.Run(120);
			Assert.True(task.GetPlayer().isQuit);
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void CancelKeyOpensTheConfigAndPauseHoldsTheSceneUntilEachReturns()
		{
			var player = engine.Start("s01").GetPlayer();
			Host.GameHost.Run(3);
			Cs2Engine.Press(Key.Escape);
			Assert.Equal(Cs2FlowManager.Flow.Config, player.flowManager.GetCurrentFlow());
			// The config script exits at once and the flow fades back; the key did not advance the scene.
			Host.GameHost.Run(90);
			Assert.Equal((Cs2FlowManager.Flow.Scene, 1), (player.flowManager.GetCurrentFlow(), player.GetCurrentStepNo()));

			ModuleDalraDor2.DalraDor2.OnToggleDevelopView(true);
			Cs2Engine.Press();
			Assert.Equal((Cs2FlowManager.Flow.Pause, 1), (player.flowManager.GetCurrentFlow(), player.GetCurrentStepNo()));
			ModuleDalraDor2.DalraDor2.OnToggleDevelopView(false);
			// The next step writes the backlog; the config closing with the language unchanged left it alone.
			Cs2Engine.Press();
			Assert.True(player.GetTask().IsEnd);
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void CallReturnsToTheLineAfterItAndAMissingLabelSkipsNothing()
		{
			var player = engine.Start("s03").GetPlayer();
			Host.GameHost.Run(3);
			Assert.True(player.novelCommand.IsInputWait);
			Assert.Equal((1, 1, 1), (Var(15), Var(13), Var(14)));
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void QuickLoadOfTheFirstStepReplaysItAndTheSceneEndStillEndsTheFes()
		{
			var last = ModuleDalraDor2.DalraDor2.cs2Player;
			last?.Quit();
			last?.Dispose();
			var fes = (TaskFeScript)ScriptManager.Instance.LoadScript("fes", "kcs");
			Host.GameHost.Run(3);
			var player = ModuleDalraDor2.DalraDor2.cs2Player;
			Assert.Equal((1, "一つ目"), (player.GetCurrentStepNo(), player.GetCs2Data().messageWindow.currentMessage));
			// F1 before any step change (no step buffer yet), Enter, F2: a new task replays the first step, child of the FES.
			Cs2Engine.Press(Key.F1);
			Cs2Engine.Press();
			Assert.Equal(2, player.GetCurrentStepNo());
			Cs2Engine.Press(Key.F2);
			// The load flow fades out, loads and fades in, half a second each.
			Host.GameHost.Run(100);
			var loaded = ModuleDalraDor2.DalraDor2.cs2Player;
			Assert.Equal(Cs2FlowManager.Flow.Scene, loaded.flowManager.GetCurrentFlow());
			Assert.True(player.GetTask().IsEnd);
			Assert.Same(loaded.GetTask(), Assert.Single(ModuleDalraDor2.DalraDor2.ScriptModelScene.ScriptTasks));
			Assert.Same(loaded.GetTask(), fes.fesPlayer.ChildScriptTask);
			Assert.Equal((1, "一つ目"), (loaded.GetCurrentStepNo(), loaded.GetCs2Data().messageWindow.currentMessage));
			// Two more steps and the title: the scene's exit code reaches the FES, which exits.
			Cs2Engine.Press();
			Cs2Engine.Press();
			Cs2Engine.Press();
			Assert.Equal((true, 0), (loaded.isQuit, fes.ExitCode));
			fes.EndTask();
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void BacklogOpenedAtTheThirdStepHoldsTheFirstTwoMessages()
		{
			var player = engine.Start("s05").GetPlayer();
			Host.GameHost.Run(3);
			Cs2Engine.Press();
			Cs2Engine.Press();
			// PageUp opens the backlog (its script is missing, so it closes at once). The scene start made the log, so the
			// first step's text went in when that step ended (newest first).
			Cs2Engine.Press(Key.PageUp);
			Host.GameHost.Run(10);
			Assert.Equal(3, player.GetCurrentStepNo());
			Assert.Equal(new[] { (2, "二つ目\\n;"), (1, "一つ目\\n;") }, player.GetCs2Data().logInfo.Log.Select(n => (n.step, n.message)));
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void SceneFileThatSimplyEndsWaitsAtItsEnd()
		{
			var player = engine.Start("s06").GetPlayer();
			Host.GameHost.Run(3);
			// Each press past the last step finds no label to read ahead from.
			Cs2Engine.Press();
			Cs2Engine.Press();
			Assert.Equal((false, true), (player.GetTask().IsEnd, player.novelCommand.IsInputWait));
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void MessageMarkerWithoutANumberStaysAsText()
		{
			GlobalData.Instance.stringVariable.SetVariable(1, "花子");
			var player = engine.Start("s07").GetPlayer();
			Host.GameHost.Run(3);
			Assert.Equal((1, "$strと花子"), (player.GetCurrentStepNo(), player.GetCs2Data().messageWindow.currentMessage));
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void MovieHoldsTheScriptUntilItEnds()
		{
			var player = engine.Start("s04").GetPlayer();
			for (int i = 0; i < 10 && player.flowManager.GetCurrentFlow() != Cs2FlowManager.Flow.Movie; i++) Host.GameHost.Run(1);
			Assert.Equal(("ma", 0), (player.GetCs2Data().playMovieFileName, Var(16)));
			for (int i = 0; i < 300 && !player.novelCommand.IsInputWait; i++) Host.GameHost.Run(1);
			Assert.Equal(("mb", 1), (player.GetCs2Data().playMovieFileName, Var(16)));
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
