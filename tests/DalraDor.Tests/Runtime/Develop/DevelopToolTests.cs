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
using DalraDor.Tests.Runtime.Config;
using DalraDor.Tests.Runtime.Cs2;
using Xunit;

namespace DalraDor.Tests.Runtime.Develop
{
	/// <summary>
	/// The sample game copied to a temp folder with more CS2 scenes (each showing bg 1 and fg 1), booted by the host with TestFes
	/// (which starts 0_02_06) while a pipe server plays the developer tool that the engine's pipe client connects to.
	/// </summary>
	public sealed class DevelopGame : SampleGame
	{
		public readonly NamedPipeServerStream Pipe = new NamedPipeServerStream("DalraDor", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
		public readonly Task PipeConnected;
		public readonly string FirstScene;

		public DevelopGame()
		{
			foreach (var scene in new[] { "0_02_06", "s02", "s03" }) Write($"scene/{scene}.txt", $"#{scene}\n\tbg 1 bg01\n\tfg 1 bg01\n\tdraw\n\t{scene} です\n");
			PipeConnected = Pipe.WaitForConnectionAsync();
			Host.GameHost.Build(game, typeof(TestFes));
			Host.GameHost.Run(10);
			FirstScene = Scene;
		}

		public static string Scene => DevelopManager.Instance.DebugInfo.GetDebugText().Split('\n')[0].Trim();

		public override void Dispose()
		{
			Pipe.Dispose();
			base.Dispose();
		}
	}

	public class DevelopToolTests : IClassFixture<DevelopGame>
	{
		readonly DevelopGame game;
		public DevelopToolTests(DevelopGame game) { this.game = game; }

		static string Scene => DevelopGame.Scene;

		// TestFes, named by the host's boot option, started 0_02_06. S opens the view (hidden at the start), listing the
		// labels of the scene folder; the cursor keys and Enter choose a label and TestFes starts that scene; L enumerates
		// the labels again, C copies the debug text.
		[Fact]
		public void SceneSelectViewListsLabelsAndStartsTheChosenScene()
		{
			Assert.Equal("#0_02_06", game.FirstScene);
			var view = DalraDor.Instance.SceneSelectObject.GetComponent<SceneSelectView>();
			Assert.False(view.gameObject.activeSelf);
			Cs2Engine.Press(Key.S);
			Assert.True(view.gameObject.activeSelf);
			Assert.Subset(view.Contents.Select(c => c.Text).ToHashSet(), new HashSet<string> { "0_02_06", "s01", "s02", "s03" });

			int index = view.Contents.FindIndex(c => c.Text == "s02");
			for (int i = 0; i < index; i++) Cs2Engine.Press(Key.DownArrow);
			Assert.Equal(index, view.SelectedIndex);
			Cs2Engine.Press(Key.Enter);
			Assert.Equal("#s02", Scene);
			Assert.False(view.gameObject.activeSelf);

			game.Write("scene/s03.txt", "#s03\n\tbg 1 bg01\n\tdraw\n\ts03 です\n#s04\n\tさらに\n");
			Cs2Engine.Press(Key.L);
			Cs2Engine.Press(Key.S);
			Assert.True(SpinWait.SpinUntil(() => { PlayerLoop.RunFrame(); return view.Contents.Any(c => c.Text == "s04"); }, 5000));
			Cs2Engine.Press(Key.C);
			Assert.StartsWith("#s02", GUIUtility.systemCopyBuffer);
			Cs2Engine.Press(Key.S);
			Assert.Empty(PlayerLoop.Errors);
		}

		// Q opens the visual status view (it wakes when first shown); clicks at the host's layout on its FG target and bank 1
		// pick fg 1, and 100 typed into its position's x field goes to the status CS2's get reads and moves the graphic; Q
		// again closes it and puts the status back. P opens and closes the VRAM view's camera.
		[Fact]
		public void VisualStatusViewMovesTheChosenGraphicAndPFlipsTheVramView()
		{
			var status = DalraDor.Instance.VisualStatusViewObject;
			Cs2Engine.Press(Key.Q);
			Assert.True(status.activeSelf);
			var input = new Dictionary<int, List<Action>>();
			Host.GameHost.QueueClick(input, 1, new Vector2(210, 700));
			Host.GameHost.QueueClick(input, 3, new Vector2(45, 670));
			Host.GameHost.QueueClick(input, 5, new Vector2(160, 560));
			foreach (var (key, f) in new[] { (Key.Digit1, 7), (Key.Digit0, 9), (Key.Digit0, 11), (Key.Enter, 13) }) Host.GameHost.QueueKey(input, f, key);
			Host.GameHost.Run(16, input);
			var view = status.GetComponent<VisualStatusView>();
			Assert.Equal(("FG 1", "bg01"), (view.ViewText.text, view.ViewFile.text));
			var fg = KeyManager<GraphicManager, CsGraphic>.Instance["fg 1"];
			Assert.Equal((100f, 100f), (fg.Status.Position.x, fg.GraphicBaseGameObject.transform.localPosition.x));
			Cs2Engine.Press(Key.Q);
			Assert.Equal((false, 0f), (status.activeSelf, fg.Status.Position.x));

			Cs2Engine.Press(Key.P);
			Assert.NotNull(GameObject.Find("VramViewCamera"));
			Cs2Engine.Press(Key.P);
			Assert.Null(GameObject.Find("VramViewCamera"));
		}

		// Every boot on Windows/Mac (DalraDor sets windows64) starts the server and the pipe client. Through the pipe the
		// tool picks a scene (DalraDor.SelectScene reaches TestFes) and asks for the data folder, then for the graphics;
		// through the server it asks for the global variables.
		[Fact]
		public void DevelopToolTalksThroughPipeAndServer()
		{
			var pipe = game.Pipe;
			Assert.True(game.PipeConnected.Wait(5000));
			pipe.WriteByte((byte)PipedCommon.DataStatus.Send);
			PipedCommon.Write(pipe, new PipedData("SceneSelect", "s03"));
			Assert.True(SpinWait.SpinUntil(() => { PlayerLoop.RunFrame(); return Scene == "#s03"; }, 5000));

			PipedData Ask(string message)
			{
				pipe.WriteByte((byte)PipedCommon.DataStatus.SendWithRead);
				PipedCommon.Write(pipe, new PipedData(message));
				var read = Task.Run(() => PipedCommon.Read(pipe));
				Assert.True(read.Wait(5000), message + " unanswered");
				return read.Result;
			}
			var reply = Ask("RequestCurrentDir");
			Assert.Equal(("CurrentDir", PackageManager.CurrentDataPath), (reply.Message, Encoding.UTF8.GetString(reply["dir"])));
			reply = Ask("RequestGraphicInfo");
			Assert.True(reply.Message == "GraphicStatus" && reply.Datas.ContainsKey("bg 1"));

			// The server listens on this machine's first IPv4 address (loopback when it has none other), the tool too.
			GlobalData.Instance.globalVariableSet.intVariable[100] = 4321;
			using var tool = new Connection<ParamObject>(new HostAddress((int)ProviderPort.DeveloperTool) { Name = ProviderName.DeveloperTool });
			_ = tool.SubscribeAsync(_ => { });
			var accepted = new TaskCompletionSource<bool>();
			tool.RequestConnection(ProviderName.DalraDor, new HostAddress((int)ProviderPort.DalraDor), b => accepted.TrySetResult(b));
			Assert.True(accepted.Task.Wait(5000) && accepted.Task.Result);
			var answer = new TaskCompletionSource<ParamObject>();
			tool.PublishRequest(new ParamObject { Command = "Variable", Param = "Get" }, p => answer.TrySetResult(p));
			Assert.True(answer.Task.Wait(5000));
			Assert.Equal(4321, ((VariableSet)answer.Task.Result.Tag).intVariable[100]);
		}
	}
}
