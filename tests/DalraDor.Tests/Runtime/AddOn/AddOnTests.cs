using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DalraDor.Config;
using DalraDor.Host;
using DalraDor.Module.FeScript;
using DalraDor.Tests.FileSystem;
using DalraDor.Tests.Runtime.Config;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace DalraDor.Tests.Runtime.AddOn
{
	/// <summary>
	/// The add-ons on the host's AddOn object, started by a FES main script (execaddon, messagebox) and driven by clicks
	/// and keys as a player would: buttons at the host's layout (OK 540,300, Cancel 740,300, text fields 640,400/440).
	/// </summary>
	public sealed class AddOnTests : SampleGame
	{
		// Waits for the add-on, keeps its exit code in \0, ends it and sets \1.
		const string Wait = "\tgoto WAIT\n#WAIT\n\twait 1\n\tif _EXITCODE_!=-1 goto DONE\n#DONE\n\t\\0 = _EXITCODE_\n\texitaddon\n\t\\1 = 1\n\tgoto IDLE\n#IDLE\n\twait 60\n";
		readonly Dictionary<int, List<Action>> input = new Dictionary<int, List<Action>>();

		FeScriptPlayer Boot(string script)
		{
			Write("config/BootScript.json", "{ \"addon\": \"fes\" }");
			Write("fes/addon.txt", script);
			GameHost.Build(game);
			GameHost.Run(3);
			return ((TaskFeScript)ScriptFlow.Instance.MainTask).fesPlayer;
		}

		void Click(int frame, float x, float y) => GameHost.QueueClick(input, frame, new Vector2(x, y));

		/// <summary>Types lower-case letters and digits, one key every other frame from the given frame.</summary>
		void Type(int frame, string text)
		{
			foreach (var c in text) GameHost.QueueKey(input, frame += 2, Enum.Parse<Key>(char.IsDigit(c) ? "Digit" + c : c.ToString(), true));
		}

		void Play(int frames)
		{
			GameHost.Run(frames, input);
			input.Clear();
		}

		static Transform AddOn(string name) => GameObject.Find("AddOn").transform.Find(name);

		// J31: messagebox stops the script on its line until a button answers; Cancel writes 1 to the variable.
		[Fact]
		public void MessageBoxStopsTheScriptUntilAnsweredAndWritesTheAnswer()
		{
			var fes = Boot("#START\n\tmessagebox 3 0 確認 終了しますか\n\t\\4 = 1\n\tgoto IDLE\n#IDLE\n\twait 60\n");
			var dialog = AddOn("MessageBoxDialog");
			Assert.True(dialog.gameObject.activeSelf);
			Assert.Equal(("確認", "終了しますか"), (dialog.Find("Title").GetComponent<UnityEngine.UI.Text>().text, dialog.Find("Message").GetComponent<UnityEngine.UI.Text>().text));
			Play(5);
			Assert.Equal(0, fes.GetPrivateVariable(4));

			Click(2, 740, 300);
			Play(10);
			Assert.Equal((1, 1), (fes.GetPrivateVariable(3), fes.GetPrivateVariable(4)));
			Assert.False(dialog.gameObject.activeSelf);
			Assert.Empty(PlayerLoop.Errors);
		}

		// J31: the typed text goes to the string variable; a text shorter than the minimum length is refused and the
		// dialog stays open.
		[Fact]
		public void InputTextFillsTheStringVariableAndRefusesATooShortText()
		{
			var fes = Boot("#START\n\texecaddon InputTextDialog 5 3 12 名前\n" + Wait);
			Click(2, 640, 400);
			Type(4, "ab");
			Click(10, 540, 300);
			Play(15);
			Assert.Equal((0, ""), (fes.GetPrivateVariable(1), GlobalData.Instance.stringVariable.GetVariable(5)));
			Assert.True(AddOn("InputTextDialog").gameObject.activeSelf);

			Click(2, 640, 400);
			Type(4, "c");
			Click(10, 540, 300);
			Play(15);
			Assert.Equal((1, 0, "abc"), (fes.GetPrivateVariable(1), fes.GetPrivateVariable(0), GlobalData.Instance.stringVariable.GetVariable(5)));
			Assert.Empty(PlayerLoop.Errors);
		}

		// J30: the PIN step signs in (twitter.json in the save folder), then the message and the line's text are posted
		// with the captured screen.
		[Fact]
		public void TweetSignsInWithThePinAndPostsTheTextWithTheCapture()
		{
			var fes = Boot("#START\n\texecaddon TweetDialog key secret https:\\/\\/example.com\n" + Wait);
			Click(2, 640, 400);
			Type(4, "1234");
			Click(14, 540, 300);
			Click(30, 640, 440);
			Type(32, "hi");
			Click(40, 540, 300);
			Play(50);
			Assert.Equal((1, 0), (fes.GetPrivateVariable(1), fes.GetPrivateVariable(0)));
			var tweet = Twity.Client.PostedTweets[^1];
			Assert.Equal("hi https://example.com", tweet.Status);
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, Assert.Single(tweet.Media)[..2]);
			Assert.Contains("accessTokenSecret", System.IO.File.ReadAllText(ConfigData.Instance.SaveFolder + "/twitter.json"));
			Assert.Empty(PlayerLoop.Errors);
		}

		// J32: install.xml and the packages it lists come from a file:// base address into the data root, checked by MD5
		// and listed in download.json.
		[Fact]
		public void DownloadPackagesFetchesTheListedFilesIntoTheDataRoot()
		{
			var server = Path.Combine(game, "server");
			Directory.CreateDirectory(server);
			var xml = "<document>";
			foreach (var (name, text) in new[] { ("a.pak", "first"), ("b.pak", "second package") })
			{
				System.IO.File.WriteAllText(Path.Combine(server, name), text);
				var md5 = Convert.ToHexString(MD5.HashData(System.Text.Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
				xml += $"<{name[0]}><MD5>{md5}</MD5><SIZE>{text.Length}</SIZE><OUT>{name}</OUT><IN>{name}</IN></{name[0]}>";
			}
			System.IO.File.WriteAllText(Path.Combine(server, "install.xml"), xml + "</document>");

			var fes = Boot("#START\n\texecaddon DownloadPackages file:\\/\\/" + server.Replace("/", "\\/") + "\n" + Wait);
			Click(5, 540, 300);
			Play(60);
			Assert.Equal((1, 0), (fes.GetPrivateVariable(1), fes.GetPrivateVariable(0)));
			var root = Path.Combine(game, "DalraDor");
			Assert.Equal(("first", "second package"), (System.IO.File.ReadAllText(Path.Combine(root, "a.pak")), System.IO.File.ReadAllText(Path.Combine(root, "b.pak"))));
			Assert.Matches("a\\.pak.*b\\.pak", System.IO.File.ReadAllText(Path.Combine(root, "download.json")));
			Assert.Empty(PlayerLoop.Errors);
		}

		// J29: table/minigame.json's stage runs Opening, Main (a click scores the stage table's point for id -1),
		// Result (its exit button ends it) and Ending; the hi-score and rank land in global ints 631/641 and 0 reaches the
		// script.
		[Fact]
		public void MiniGameRunsItsFlowsAndKeepsTheHiScore()
		{
			Write("table/minigame.json", "{\"TestStage\":\"stage1\",\"listColorTable\":[],\"listSetting\":[{\"StageNo\":1,\"StageName\":\"stage1\",\"Script\":\"stage1\","
				+ "\"BGM\":\"none\",\"VoiceTable\":\"voice1.json\",\"StageTable\":\"stage1.json\",\"PlayTime\":3}]}");
			Write("table/voice1.json", "{\"voiceTable\":[]}");
			Write("table/stage1.json", "{\"pointTable\":[{\"ID\":-1,\"Point\":100,\"Tension\":1,\"Pleasure\":0,\"Love\":0}],\"chainTable\":[]}");
			Write("python/stage1.py", "# the stage script (PythonInstance runs none)\n");
			System.IO.File.WriteAllBytes(Path.Combine(game, "DalraDor", "image", "minigame_result_tr.atx"), DataRoot.Buttons("minigame_result_tr", 3, 400, 720, 40));

			var fes = Boot("#START\n\texecaddon LP02MiniGameObject stage1\n" + Wait);
			// Clicks over the result screen's exit button: during Main each one scores, on the result screen the first
			// one points at the button and the next pushes it.
			for (int f = 40; f < 1400; f += 40) Click(f, 1000, 300);
			Play(1500);
			Assert.Equal((1, 0), (fes.GetPrivateVariable(1), fes.GetPrivateVariable(0)));
			int hiScore = GlobalData.Instance.globalVariableSet.intVariable[631];
			Assert.True(hiScore >= 100 && hiScore % 100 == 0, "hi-score " + hiScore);
			Assert.Equal(5, GlobalData.Instance.globalVariableSet.intVariable[641]);
			Assert.Null(AddOn("LP02MiniGameObject").Find("LP02MiniGameMain"));
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
