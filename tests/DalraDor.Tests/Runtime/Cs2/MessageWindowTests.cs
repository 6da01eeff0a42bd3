using System.Linq;
using DalraDor.Host;
using DalraDor.Tests.Runtime.Config;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Cs2
{
	/// <summary>The sample's message window (fes/meswnd.txt, an NVSTRING) through the host's loop on a copy of sample/.</summary>
	public sealed class MessageWindowTests : SampleGame
	{
		/// <summary>Frames until the window's first character shows, then ten more: the characters shown by then.</summary>
		static int ShownTenFramesIn()
		{
			int Shown() => Object.FindObjectsOfType<TMPro.TextMeshPro>().Count(t => t.text != "" && t.color.a > 0 && t.gameObject.activeInHierarchy);
			for (int f = 0; f < 300 && Shown() == 0; f++) PlayerLoop.RunFrame();
			Host.GameHost.Run(10);
			return Shown();
		}

		// The window starts at the config's MessageScrollSpeed (2); the auto command's speed 8 (MES_SCROLLSPD) reaches
		// the line the window already has, four times slower.
		[Fact]
		public void NvStringWindowScrollsAtTheConfigSpeedAndTheAutoCommandsSpeed()
		{
			var text = new string('あ', 40);
			Write("scene/s01.txt", $"#s01\n\t{text}\n\n\tauto on 1 0 8\n\t{text}\n\n\ttitle\n");
			GameHost.Build(game);
			var first = ShownTenFramesIn();
			Assert.InRange(first, 1, 39);
			Host.GameHost.Run(60);
			Cs2Engine.Press();
			Assert.InRange(ShownTenFramesIn(), 1, first / 2);
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
