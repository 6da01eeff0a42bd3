using System.IO;
using DalraDor.Config;
using DalraDor.Host;
using DalraDor.Tests.Runtime.Cs2;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace DalraDor.Tests.Runtime.Config
{
	/// <summary>The config screen (FES config, opened by Escape during a message) through the host's loop on a copy of sample/.</summary>
	public sealed class ConfigScreenTests : SampleGame
	{
		[Fact]
		public void ConfigScreenChangesSettingsThatTheNextStartReadsBack()
		{
			Write("fes/config.txt", "#START\n\tsndvolume bgm 25\n\tsndmute se 1\n\tsndvoicemute voice 1\n\tsetconfig Text MessageScrollSpeed 5\n\tgetconfig Text AutoModeSpeed #600\n"
				+ "\toperateinactive 1\n\tpreventscreensaver 1\n\twindowsize 960 540\n\tupdateconfig\n\texit 0\n");
			GameHost.Build(game);
			NextMessage();
			try
			{
				Cs2Engine.Press(Key.Escape);
				Host.GameHost.Run(60);
				Assert.Equal((3, true, SleepTimeout.NeverSleep), (GlobalData.Instance.globalVariableSet.intVariable[600], Application.runInBackground, Screen.sleepTimeout));
				Assert.Equal((960, 540), (Screen.width, Screen.height));
				// Written when the screen closes (updateconfig), read by the next start.
				Assert.Contains("\"label\":\"bgm\",\"id\":0,\"volume\":0.25,\"mute\":false", Saved("SoundConfig.json"));
				Assert.Contains("\"MessageScrollSpeed\":5", Saved("TextConfig.json"));
				Assert.Empty(PlayerLoop.Errors);

				EngineReset.Fresh();
				GameHost.Build(game);
				GameHost.Run(3);
				var config = ConfigData.Instance;
				Assert.Equal((0.25f, true, false, 5, 960), (config.Sound.GetVolume("bgm"), config.Sound.GetMute("se"), config.Sound.GetMute("bgm"), config.Text.MessageScrollSpeed, config.Graphic.WindowWidth));
				Assert.True(config.Sound.GetVoiceMute("voice", null));
			}
			finally
			{
				// The stand-in's window and application state outlive the engine.
				Screen.SetResolution(1280, 720, false);
				(Application.runInBackground, Screen.sleepTimeout) = (false, SleepTimeout.SystemSetting);
			}
		}

		[Fact]
		public void LanguageFromTheConfigScreenLocalizesTheNextMessagesAndTheFirstOfTheNextStart()
		{
			Write("scene/s01.txt", "#s01\n\t一つ目。\n\n\t二つ目。\n\n\t三つ目。\n\n\ttitle\n");
			Write("localize/en_s01.txt", "\tFirst.\n\n\tSecond.\n\n\tThird.\n");
			Write("fes/config.txt", "#START\n\tlanguage 2\n\tupdateconfig\n\texit 0\n");
			GameHost.Build(game);
			Assert.Equal("一つ目。", NextMessage());
			Cs2Engine.Press(Key.Enter);
			Assert.Equal("二つ目。", NextMessage("一つ目。"));
			// The shown message is drawn again in English when the language changes.
			Cs2Engine.Press(Key.Escape);
			Host.GameHost.Run(120);
			Cs2Engine.Press(Key.Enter);
			Assert.Equal("Third.", NextMessage("Second."));
			Assert.Equal("{\"current\":2}", System.IO.File.ReadAllText(Path.Combine(game, "savedata", "LanguageSeting.json")));
			Assert.Empty(PlayerLoop.Errors);

			// Started again in English: the first message (label s01, no step number) is localized too, also when the same
			// scene starts again after a return to the title from its second message.
			Write("fes/config.txt", "#START\n\treturntitle\n\texit 0\n");
			EngineReset.Fresh();
			GameHost.Build(game);
			Assert.Equal("First.", NextMessage());
			Cs2Engine.Press(Key.Enter);
			Assert.Equal("Second.", NextMessage("First."));
			Cs2Engine.Press(Key.Escape);
			Assert.Equal("First.", NextMessage("Second."));
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void LanguageChangesInAGameWithoutPathTables()
		{
			System.IO.File.Delete(Path.Combine(game, "DalraDor", "localize", "path_EN.txt"));
			System.IO.File.Delete(Path.Combine(game, "DalraDor", "localize", "path_JP.txt"));
			Write("scene/s01.txt", "#s01\n\t一つ目。\n\n\t二つ目。\n\n\ttitle\n");
			Write("localize/en_s01.txt", "\tFirst.\n\n\tSecond.\n");
			Write("fes/config.txt", "#START\n\tlanguage 2\n\tupdateconfig\n\texit 0\n");
			GameHost.Build(game);
			Assert.Equal("一つ目。", NextMessage());
			Cs2Engine.Press(Key.Escape);
			Host.GameHost.Run(120);
			Assert.Equal("First.", NextMessage("一つ目。"));
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
