using System.IO;
using DalraDor.Emote;
using DalraDor.Tests.FileSystem;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Emote
{
	[Collection("PackageManager")]
	public class EmoteManagerTests
	{
		readonly DataRoot data;
		public EmoteManagerTests(DataRoot data) { this.data = data; }

		[Fact]
		public void PlaneSetsToneAndLipSyncThatTheBankKeeps()
		{
			// Character files are read by tag PSZ, which the test folder.json sends to etc/*.txt.
			System.IO.File.WriteAllBytes(Path.Combine(data.Root, "etc", "chara.txt"), new byte[] { 1, 2 });
			var manager = SingletonClass<GlobalData>.Instance.emoteManager = new EmoteManager();
			var plane = new GameObject("mpl 3").AddComponent<EmotePlaneGameObject>();
			plane.Initialize(null, 3);
			Assert.True(plane.Load("chara"));
			Assert.Same(plane.transform, manager.GetPlayer(3).transform.parent);

			var tone = new Color(1f, 0.5f, 0.25f, 1f);
			plane.SetColor(tone);
			plane.PlayPLV(new byte[] { 9 });
			manager.Draw(10);
			manager.Draw(14);
			manager.Draw(14);  // a second plane drawing in the same frame adds nothing
			Assert.Equal(4, plane.GetAnmPassTime());
			plane.PlayPLV(null);  // a null table stops lip sync; its time stays
			manager.Draw(20);
			Assert.Equal((tone, "chara", false, 4), (manager[3].Tone, manager[3].File, manager[3].IsLipPlaying, manager[3].PassTime));

			// Starting lip sync with no table plays nothing; a missing file leaves the bank empty.
			plane.PlayCSV(null);
			Assert.False(manager[3].IsLipPlaying);
			Assert.True(plane.Load("missing"));
			Assert.Equal<(string, GameObject)>(("", null), (manager[3].File, manager.GetPlayer(3)));
		}
	}
}
