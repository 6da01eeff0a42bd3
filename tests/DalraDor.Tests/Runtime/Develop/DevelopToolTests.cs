using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalraDor.Develop;
using DalraDor.File;
using DalraDor.MessagePackShare;
using DalraDor.MessagePipe;
using DalraDor.Value;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace DalraDor.Tests.Runtime.Develop
{
	/// <summary>
	/// The sample game copied to a temp folder with more CS2 scenes, run once with TestFes (which starts 0_02_06) and a
	/// scene select view.
	/// </summary>
	public sealed class DevelopGame : IDisposable
	{
		readonly string data = Path.Combine(Path.GetTempPath(), "dalradordev-" + Guid.NewGuid().ToString("N"), "DalraDor");
		public readonly DalraDor DalraDor;
		public readonly SceneSelectView View;

		public DevelopGame()
		{
			var sample = Sample();
			foreach (var f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".cslb")))
			{
				Write(Path.GetRelativePath(sample, f), "");
				System.IO.File.Copy(f, Path.Combine(data, Path.GetRelativePath(sample, f)), true);
			}
			foreach (var scene in new[] { "0_02_06", "s02", "s03" }) Write($"scene/{scene}.txt", $"#{scene}\n\t{scene} です\n");

			PlayerLoop.Reset();
			EngineReset.Fresh();
			Application.dataPath = Path.GetDirectoryName(data) + "/Game_Data";
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().gameObject.AddComponent<AspectCamera>();
			new GameObject("Camera2D").AddComponent<Camera>();
			new GameObject("Camera3D").AddComponent<Camera>();
			DalraDor = new GameObject("DalraDor").AddComponent<DalraDor>();
			var select = new GameObject("SceneSelect");
			select.AddComponent<RectTransform>();
			View = select.AddComponent<SceneSelectView>();
			DalraDor.SceneSelectObject = select;
			new GameObject("TestFes").AddComponent<TestFes>();
			Frames(10);
		}


		static string Sample([CallerFilePath] string src = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(src), "../../../../sample/DalraDor"));

		public void Write(string name, string text)
		{
			var path = Path.Combine(data, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllText(path, text);
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++) PlayerLoop.RunFrame();
		}

		public void Dispose()
		{
			DevelopManager.Instance.End();
			DalraDor.Develop.EndDebug();
			PlayerLoop.Reset();
			EngineReset.Fresh();
			Platform.Set(Platform.platform.windows64);
			Directory.Delete(Path.GetDirectoryName(data), true);
		}
	}

	public class DevelopToolTests : IClassFixture<DevelopGame>
	{
		readonly DevelopGame game;
		public DevelopToolTests(DevelopGame game) { this.game = game; }

		static void Press(Key key)
		{
			Keyboard.current.Press(key);
			PlayerLoop.RunFrame();
			Keyboard.current.Release(key);
			DevelopGame.Frames(2);
		}

		static string Scene => DevelopManager.Instance.DebugInfo.GetDebugText().Split('\n')[0].Trim();

		// The view lists the labels of the scene folder; S hides and shows it, the cursor keys and Enter choose a label
		// and TestFes starts that scene; L enumerates the labels again, C copies the debug text.
		[Fact]
		public void SceneSelectViewListsLabelsAndStartsTheChosenScene()
		{
			var view = game.View;
			Assert.Subset(view.Contents.Select(c => c.Text).ToHashSet(), new HashSet<string> { "0_02_06", "s01", "s02", "s03" });
			Press(Key.S);
			Assert.False(view.gameObject.activeSelf);
			Press(Key.S);
			Assert.True(view.gameObject.activeSelf);

			int index = view.Contents.FindIndex(c => c.Text == "s02");
			for (int i = 0; i < index; i++) Press(Key.DownArrow);
			Assert.Equal(index, view.SelectedIndex);
			Press(Key.Enter);
			Assert.Equal("#s02", Scene);
			Assert.False(view.gameObject.activeSelf);

			game.Write("scene/s03.txt", "#s03\n\ts03 です\n#s04\n\tさらに\n");
			Press(Key.L);
			Press(Key.S);
			Assert.True(SpinWait.SpinUntil(() => { PlayerLoop.RunFrame(); return view.Contents.Any(c => c.Text == "s04"); }, 5000));
			Press(Key.C);
			Assert.StartsWith("#s02", GUIUtility.systemCopyBuffer);
		}

		// On Windows/Mac the manager starts the server and the pipe client. Through the pipe the tool picks a scene
		// (DalraDor.SelectScene reaches TestFes) and asks for the data folder; through the server it asks for the
		// global variables.
		[Fact]
		public void DevelopToolTalksThroughPipeAndServer()
		{
			using var pipe = new NamedPipeServerStream("DalraDor", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
			var connected = pipe.WaitForConnectionAsync();
			Platform.Set(Platform.platform.Windows);
			DevelopManager.Instance.Initialize(game.DalraDor.Develop);
			Assert.True(connected.Wait(5000));

			pipe.WriteByte((byte)PipedCommon.DataStatus.Send);
			PipedCommon.Write(pipe, new PipedData("SceneSelect", "s03"));
			Assert.True(SpinWait.SpinUntil(() => { PlayerLoop.RunFrame(); return Scene == "#s03"; }, 5000));

			pipe.WriteByte((byte)PipedCommon.DataStatus.SendWithRead);
			PipedCommon.Write(pipe, new PipedData("RequestCurrentDir"));
			var reply = PipedCommon.Read(pipe);
			Assert.Equal(("CurrentDir", PackageManager.CurrentDataPath), (reply.Message, Encoding.UTF8.GetString(reply["dir"])));

			// The server listens on this machine's first IPv4 address (loopback when it has none other).
			var server = new HostAddress(38222);
			GlobalData.Instance.globalVariableSet.intVariable[100] = 4321;
			using var tool = new Connection<ParamObject>(new HostAddress("127.0.0.1", (int)ProviderPort.DeveloperTool) { Name = ProviderName.DeveloperTool });
			_ = tool.SubscribeAsync(_ => { });
			var accepted = new TaskCompletionSource<bool>();
			tool.RequestConnection(ProviderName.DalraDor, server, b => accepted.TrySetResult(b));
			Assert.True(accepted.Task.Wait(5000) && accepted.Task.Result);
			var answer = new TaskCompletionSource<ParamObject>();
			tool.PublishRequest(new ParamObject { Command = "Variable", Param = "Get" }, p => answer.TrySetResult(p));
			Assert.True(answer.Task.Wait(5000));
			Assert.Equal(4321, ((VariableSet)answer.Task.Result.Tag).intVariable[100]);
			DevelopManager.Instance.End();
		}
	}
}
