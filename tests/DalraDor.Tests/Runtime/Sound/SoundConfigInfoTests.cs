using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DalraDor.Config;
using DalraDor.Host;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Sound
{
	public class SoundConfigInfoTests
	{
		const string Json = @"{ ""InfoList"": [ { ""label"": ""master"", ""id"": 0, ""volume"": 1, ""prefix"": """", ""childs"": [
			{ ""label"": ""voice"", ""id"": 1, ""volume"": 0.8, ""prefix"": """", ""childs"": [
				{ ""label"": ""aoi"", ""id"": 1, ""prefix"": ""v_aoi"" },
				{ ""label"": ""aoi2"", ""id"": 2, ""prefix"": ""v_aoi2"" } ] },
			{ ""label"": ""bgm"", ""id"": 2, ""prefix"": """" } ] } ] }";

		// sound.json as SoundConfig reads it: a label picks its node, a file name then picks the
		// descendant with the longest matching prefix (names compared lower-case); ids walk the tree.
		[Fact]
		public void LabelAndFileNameFindTheChannelNode()
		{
			var info = JsonUtility.FromJson<SoundConfigInfo>(Json);

			var aoi2 = info.SearchFromFilename("voice", "V_AOI2_001");
			Assert.Equal("aoi2", aoi2.label);
			Assert.Equal("voice", aoi2.parent.label);
			Assert.Equal("aoi", info.SearchFromFilename("voice", "v_aoi_001").label);
			Assert.Equal("voice", info.SearchFromFilename("voice", "se001").label);
			Assert.Equal("master", info.SearchFromFilename(null, null).label);
			Assert.Null(info.SearchFromFilename("movie", "v_aoi_001"));

			Assert.Equal("aoi2", info.SearchFromIds(new[] { 1, 2 }).label);
			Assert.Equal("bgm", info.SearchFromIds(new[] { 2 }).label);
			Assert.Null(info.SearchFromIds(new[] { 3 }));
		}

		// The sample's scene starts bgm01 (0.25 s long); with both loop boundaries in table/LoopPoint.json the decoder loops
		// between them and the BGM plays on.
		[Fact]
		public void BgmWithBothLoopBoundariesPlaysOn()
		{
			var game = Path.Combine(Path.GetTempPath(), "bgm-" + Guid.NewGuid().ToString("N")[..8]);
			var sample = Sample();
			foreach (var f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".cstx") && !f.EndsWith(".cslb")))
			{
				var to = Path.Combine(game, "DalraDor", Path.GetRelativePath(sample, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				System.IO.File.Copy(f, to);
			}
			Directory.CreateDirectory(Path.Combine(game, "DalraDor/table"));
			System.IO.File.WriteAllText(Path.Combine(game, "DalraDor/table/LoopPoint.json"), @"{ ""loopPoint"": [ { ""name"": ""bgm01.ogg"",
				""timeIntroBoundary"": 0.02, ""timeLoopingBoundary"": 0.04, ""sampleIntroBoundary"": 800, ""sampleLoopingBoundary"": 1600 } ] }");
			Runtime.EngineReset.Fresh();
			GameHost.Build(game);
			GameHost.Run(120);

			var bgm = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.clip?.name == "bgm01");
			Assert.True(bgm.isPlaying && bgm.time > 1f, string.Join("\n", PlayerLoop.Errors));
			Assert.Empty(PlayerLoop.Errors);
			Runtime.EngineReset.Fresh();
			Directory.Delete(game, true);
		}

		static string Sample([CallerFilePath] string src = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(src), "../../../../sample/DalraDor"));
	}
}
