/*
 * Saves a Task through SaveLoadManager under a fresh save type, then loads that file into an empty
 * Task registered under the same key. It checks that label, line, and variables addressed by
 * number and by name come back, and that OnAfterLoad ran once. A file cut short must fail with
 * messages, and a missing file must fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalraDor.File;
using DalraDor.Value;
using Xunit;

namespace DalraDor.Tests.Core
{
	public class SaveDataTests
	{
		// Saves like ScriptTask: packed keys, strings, an int and its VariableSet as signature bytes.
		class Task : ISaveData
		{
			public string Label;
			public int Line;
			public VariableSet Variable = new VariableSet();
			public int AfterLoad;

			public void OnSaveData(SaveBuffer b)
			{
				b.SetString("label", Label);
				b.SetInt("line", Line);
				// The whole VariableSet is stored as one byte array, so OnLoadData fails when that
				// array does not turn back into a VariableSet.
				b["variable"] = SaveBuffer.ObjectToByteArray(Variable);
			}
			public bool OnLoadData(SaveBuffer b)
			{
				Label = b.GetString("label");
				Line = b.GetInt("line");
				Variable = SaveBuffer.ObjectFromByteArray<VariableSet>(b["variable"]);
				return Variable != null;
			}
			public List<string> GetSavePackKeys() => new List<string> { "label", "line", "variable" };
			public bool OnAfterLoad() { AfterLoad++; return true; }
			public void OnDebugData(SaveBuffer b, SaveDebugText text) { }
		}

		[Fact]
		public void SaveFileRoundTripAndCorruptFile()
		{
			var mgr = SaveLoadManager.Instance;
			// The GUID suffix gives this run its own save type and folder, and the finally block
			// deletes that folder.
			var type = "test" + Guid.NewGuid().ToString("N");
			var path = Path.Combine(Path.GetTempPath(), type, "save.dat");
			mgr.AddSaveType(type);
			var saved = new Task { Label = "scene01", Line = 42 };
			saved.Variable.IntVariable[3] = 7;
			saved.Variable.IntVariable["flag"] = 1;
			saved.Variable.StrVariable[2] = "名前";
			Assert.True(mgr.AddSaveObject(type, "task", saved));
			try
			{
				Assert.True(mgr.Save(type, path));

				var loaded = new Task();
				// Swapping in an empty object under the same key means the values asserted below
				// can only come from the file.
				mgr.RemoveSaveObject(type, "task");
				mgr.AddSaveObject(type, "task", loaded);
				Assert.True(mgr.Load(type, path), string.Join("\n", mgr.ErrorMessage.Errors ?? new List<string>()));
				Assert.Equal(("scene01", 42, 1), (loaded.Label, loaded.Line, loaded.AfterLoad));
				Assert.Equal(7, loaded.Variable.IntVariable[3]);
				Assert.Equal(1, loaded.Variable.IntVariable["flag"]);
				Assert.Equal("名前", loaded.Variable.StrVariable[2]);

				// A file cut short fails to load and reports why; a missing file just fails.
				var bytes = System.IO.File.ReadAllBytes(path);
				System.IO.File.WriteAllBytes(path, bytes[..^6]);
				Assert.False(mgr.Load(type, path));
				Assert.NotEmpty(mgr.ErrorMessage.Errors);
				Assert.False(mgr.Load(type, path + ".none"));
			}
			finally { Directory.Delete(Path.GetDirectoryName(path), true); }
		}
	}
}
