using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DalraDor.Host;
using DalraDor.Sound;
using DalraDor.Tests.Runtime.Config;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Sound
{
	/// <summary>CS2 bgm/se commands on a copy of sample/ with its sound config, through the host's loop.</summary>
	public sealed class SampleSoundTests : SampleGame
	{
		void Ogg(string to) => System.IO.File.Copy(Path.Combine(game, "DalraDor/sound/bgm/bgm01.ogg"), Path.Combine(game, "DalraDor", to));

		// se01 alone in the SE folder: the sample's config gives it the se entry (prefix "se") and bgm01 the bgm entry.
		[Fact]
		public void SeAndBgmPlayEachThroughItsOwnEntry()
		{
			Directory.CreateDirectory(Path.Combine(game, "DalraDor/sound/se"));
			Ogg("sound/se/se01.ogg");
			Write("scene/s01.txt", "#s01\n\tbgm 0 bgm01\n\tse 0 se01\n\t一つ目。\n\n\ttitle\n");
			GameHost.Build(game);
			GameHost.Run(60);

			var sources = Object.FindObjectsOfType<AudioSource>();
			Assert.Equal(("BGM", true), sources.Where(a => a.clip?.name == "bgm01").Select(a => (a.outputAudioMixerGroup.name, a.isPlaying)).Single());
			Assert.Equal(("SE", true), sources.Where(a => a.clip?.name == "se01").Select(a => (a.outputAudioMixerGroup.name, a.isPlaying)).Single());
			Assert.Empty(PlayerLoop.Errors);
		}

		// "while 3" runs its body three times at the start of a sound script as after a first line or another while, and a
		// while whose body ends with a while counts its own passes too. (A "%" name matches no prefix, so the script gets the
		// catch-all pcm entry and its files come from the voice folder.)
		[Fact]
		public void SoundScriptThatBeginsWithWhileLoopsItsBody()
		{
			Directory.CreateDirectory(Path.Combine(game, "DalraDor/sound/voice"));
			Ogg("sound/voice/se01.ogg");
			Write("sound/script/atstart.txt", "while 3\n\tplay se01\n\twait\nend\n");
			Write("sound/script/second.txt", "volume 100\nwhile 3\n\tplay se01\n\twait\nend\n");
			Write("sound/script/nested.txt", "while 2\nwhile 2\n\tplay se01\n\twait f1\nend\nend\nend\n");
			Write("sound/script/twice.txt", "while 2\n\tplay se01\n\twait f1\nend\nwhile 3\n\tplay se01\n\twait f1\nend\n");
			Write("scene/s01.txt", "#s01\n\tse 0 %atstart\n\tse 1 %second\n\tse 2 %nested\n\tse 3 %twice\n\t一つ目。\n\n\ttitle\n");
			GameHost.Build(game);
			GameHost.Run(180);

			Assert.Equal(15, Regex.Matches(log.ToString(), "Sound Play").Count);
			Assert.Empty(PlayerLoop.Errors);
		}

		// A fade from 20 to 80 percent (SoundController.CommandFade, in frames) leaves the sample's bgm at 80 percent, playing;
		// a CsSound2 paused when its motion updates keeps its channel and plays again when replayed.
		[Fact]
		public void FadedAndPausedSoundsPlayOn()
		{
			GameHost.Build(game);
			GameHost.Run(60);
			var sound2 = new CsSound2();
			sound2.Load("bgm01");
			sound2.Play();
			sound2.Pause();
			sound2.UpdateMotion(0);
			sound2.Replay();
			Assert.True(sound2.IsPlay());

			var type = typeof(CsSound).Assembly.GetType("DalraDor.Controller.SoundController");
			var controller = typeof(SingletonClass<>).MakeGenericType(type).GetProperty("Instance").GetValue(null);
			type.GetMethod("CommandFade").Invoke(controller, new object[] { "bgm 0", 6f, 20, 80 });
			GameHost.Run(30);
			var bgm = (CsSound)type.GetMethod("GetSoundFromKey").Invoke(controller, new object[] { "bgm 0" });
			Assert.Equal((0.8, true), (System.Math.Round(bgm.Status.Volume, 3), bgm.IsPlay()));
			Assert.Empty(PlayerLoop.Errors);
		}

		// The sample's scene starts bgm01 (0.25 s long); with both loop boundaries in table/LoopPoint.json the decoder loops
		// between them and the BGM plays on.
		[Fact]
		public void BgmWithBothLoopBoundariesPlaysOn()
		{
			Write("table/LoopPoint.json", @"{ ""loopPoint"": [ { ""name"": ""bgm01.ogg"",
				""timeIntroBoundary"": 0.02, ""timeLoopingBoundary"": 0.04, ""sampleIntroBoundary"": 800, ""sampleLoopingBoundary"": 1600 } ] }");
			GameHost.Build(game);
			GameHost.Run(120);

			var bgm = Object.FindObjectsOfType<AudioSource>().Single(a => a.clip?.name == "bgm01");
			Assert.True(bgm.isPlaying && bgm.time > 1f, string.Join("\n", PlayerLoop.Errors));
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
