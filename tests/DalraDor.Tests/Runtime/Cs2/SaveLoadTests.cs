using System.IO;
using DalraDor.Host;
using DalraDor.Tests.Runtime.Config;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace DalraDor.Tests.Runtime.Cs2
{
	/// <summary>The save/load screen (FES saveload, opened by the Save and Load keys) through the host's loop on a copy of sample/.</summary>
	public sealed class SaveLoadTests : SampleGame
	{
		[Fact]
		public void SaveScreenSavesToASlotAndLoadingItResumesThere()
		{
			Write("config/keyset.yaml", "table:\n  - key: Decide\n    assign: [Key.Enter]\n  - key: Save\n    assign: [Key.F5]\n  - key: Load\n    assign: [Key.F6]\n");
			Write("fes/saveload.txt", "#START\n\tif #800==1\n\t\texit 3\n\telse\n\t\tsave 3 #600\n\t\texit -2\n\tendif\n");
			GameHost.Build(game);
			var first = NextMessage();
			// Saved at the first step (no step snapshot yet).
			// The Save key (not S, the develop scene select); the screen closes with a fade that takes no input.
			Cs2Engine.Press(Key.F5);
			Host.GameHost.Run(120);
			Assert.Equal(1, GlobalData.Instance.globalVariableSet.intVariable[600]);
			Assert.All(new[] { "savedata0003.dat", "previewdata0003.dat" }, f => Assert.True(System.IO.File.Exists(Path.Combine(game, "savedata", f))));
			Cs2Engine.Press(Key.Enter);
			var second = NextMessage(first);
			Assert.NotEqual(first, second);

			Cs2Engine.Press(Key.F6);
			Assert.Equal(first, NextMessage(second));
			Assert.Contains("Load Status : OK", log.ToString());
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
