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
	}
}
