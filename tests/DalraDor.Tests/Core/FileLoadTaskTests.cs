/*
 * Runs three BridgeFile subclasses through a BridgeFileGroup and a FileLoadTask, calling CheckTask
 * until the group completes. The file needing main-thread work stops at WaitForMainThreadProcess
 * until the group's MainThreadProcess runs, the file needing neither expansion nor main-thread
 * work ends Complete, and the missing file ends in error. The group also refuses a second file
 * with a path it already holds.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using DalraDor.TaskUtility;
using Xunit;

namespace DalraDor.Tests.Core
{
	public class FileLoadTaskTests
	{
		// Loads as the program's image bridge does: bytes in Load, decoded in Expand.
		class TextFile : BridgeFile
		{
			public byte[] Data;
			public string Text;

			public TextFile(string path, bool expand, bool mainThread) : base(path)
			{
				IsNeedExpand = expand;
				IsNeedMainThreadProcess = mainThread;
			}
			public override bool Load()
			{
				// Returns false without reaching FileLoaded when the file is absent, and the test
				// expects IsError on that file afterwards.
				if (!base.Load() || !System.IO.File.Exists(FilePath)) return false;
				Data = System.IO.File.ReadAllBytes(FilePath);
				SetState(States.FileLoaded);
				return true;
			}
			public override bool Expand()
			{
				if (!base.Expand()) return false;
				// Decodes the bytes that Load stored, so it depends on Load having run first.
				Text = Encoding.UTF8.GetString(Data);
				return true;
			}
		}

		[Fact]
		public void QueuedFilesLoadExpandAndMissingFileErrs()
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			try
			{
				System.IO.File.WriteAllText(Path.Combine(dir, "a.txt"), "あいう");
				System.IO.File.WriteAllBytes(Path.Combine(dir, "b.bin"), new byte[] { 1, 2 });
				var a = new TextFile(Path.Combine(dir, "a.txt"), true, true);
				var b = new TextFile(Path.Combine(dir, "b.bin"), false, false);
				var missing = new TextFile(Path.Combine(dir, "none.txt"), true, false);
				var group = new BridgeFileGroup();
				foreach (var f in new[] { a, missing, b }) Assert.True(group.Add(f));
				Assert.False(group.Add(new TextFile(a.FilePath, false, false)));

				var task = new FileLoadTask();
				task.Add(group);
				// Polled as FileCacheManager.IsLoadReady does.
				var clock = Stopwatch.StartNew();
				// The ten-second cap stops a stalled loader from hanging the run, so the asserts
				// below fail instead.
				while (!group.IsCompleted && clock.ElapsedMilliseconds < 10000) { task.CheckTask(); Thread.Sleep(1); }

				Assert.Equal(BridgeFileBase.States.WaitForMainThreadProcess, a.State);
				Assert.Equal("あいう", a.Text);
				Assert.Equal(BridgeFileBase.States.Complete, b.State);
				Assert.Equal(new byte[] { 1, 2 }, b.Data);
				Assert.True(missing.IsError);
				Assert.True(group.IsWaitMainThreadProcess);
				group.MainThreadProcess();
				Assert.Equal(BridgeFileBase.States.Complete, a.State);
			}
			finally { Directory.Delete(dir, true); }
		}
	}
}
