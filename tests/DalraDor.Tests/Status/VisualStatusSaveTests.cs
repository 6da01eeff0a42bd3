/*
 * Round-trips graphic state through the save system. One test saves a status set under a fresh
 * save type to a temp file, then loads it into a new object registered under the same key. The
 * other test writes a graphic into a buffer and prints that buffer's debug text.
 */
using System;
using System.IO;
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Status
{
	public class VisualStatusSaveTests
	{
		[Fact]
		public void GraphicStatusSetSavedAndLoadedIsAppliedInFull()
		{
			var mgr = SaveLoadManager.Instance;
			// A fresh save type on each run keeps this test apart from others that share the
			// singleton manager.
			var type = "status" + Guid.NewGuid().ToString("N");
			var path = Path.Combine(Path.GetTempPath(), type, "save.dat");
			mgr.AddSaveType(type);
			var saved = new GraphicVisualStatusSet();
			saved.SetPosition(new Vector3(1, 2, 3));
			// The masked position replaces only x and y, so the expected position is (5, 6, 3).
			saved.SetPosition(new VectorMask(new Vector2(5, 6)));
			saved.SetRotate(new Vector3(0, 0, 90));
			saved.SetColor(new Color32(10, 20, 30, 40));
			saved.SetTone(new Color(0.5f, 0.25f, 1f, 1f));
			saved.SetDisplay(false);
			saved.Update();
			// Update clears the pending changes, so any change the loaded object reports must come
			// from the load itself.
			Assert.False(saved.GetUpdatePosition(out _));
			mgr.AddSaveObject(type, "cg00", saved);
			try
			{
				Assert.True(mgr.Save(type, path));
				var loaded = new GraphicVisualStatusSet();
				mgr.RemoveSaveObject(type, "cg00");
				// Registering under the same key makes Load fill the new object instead of the
				// saved one.
				mgr.AddSaveObject(type, "cg00", loaded);
				Assert.True(mgr.Load(type, path));

				var n = loaded.Now;
				Assert.Equal((new Vector3(5, 6, 3), new Vector3(0, 0, 90), saved.Now.Quaternion), (n.Position, n.Rotate, n.Quaternion));
				Assert.Equal((new Color32(10, 20, 30, 40), new Color(0.5f, 0.25f, 1f, 1f), false), (n.Color, n.Tone, n.IsDisplay));
				// Everything reports a change until applied once, then nothing does.
				Assert.True(loaded.GetUpdatePosition(out _) && loaded.GetUpdateDisplay(out var shown) && !shown);
				loaded.Update();
				Assert.False(loaded.GetUpdatePosition(out _) || loaded.GetUpdateDisplay(out _) || loaded.GetUpdateColor(out _));
			}
			finally
			{
				mgr.RemoveSaveObject(type, "cg00");
				Directory.Delete(Path.GetDirectoryName(path), true);
			}
		}

		// The debug text of a saved graphic shows the saved values and leaves the live graphic as it is.
		[Fact]
		public void GraphicDebugTextOfASaveLeavesTheLiveGraphicAlone()
		{
			var graphic = new global::DalraDor.CsGraphic { referenceId = 7 };
			var saved = new SaveBuffer();
			saved.OnSaveDataProcess(graphic, true);
			graphic.referenceId = 9;
			var text = new SaveDebugText();
			SaveBuffer.FromByteArray(saved.ToByteArray()).OnDebugDataProcess(graphic, text);
			Assert.Contains("\treferenceID : 7", text.Text);
			Assert.Equal(9, graphic.referenceId);
			graphic.Dispose();
		}
	}
}
