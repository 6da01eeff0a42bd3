using System;
using System.IO;
using System.Linq;
using DalraDor.File;
using DalraDor.Tests.FileSystem;
using Xunit;

namespace DalraDor.Tests.Script
{
	/// <summary>
	/// Script data in a folder of its own under the shared data root, with its own folder table; the
	/// shared table (config/folder.json) is read again on Dispose.
	/// </summary>
	public sealed class ScriptData : IDisposable
	{
		public readonly string Dir;

		public ScriptData(DataRoot root, string name = null)
		{
			name ??= "st" + Guid.NewGuid().ToString("N")[..8];
			Dir = Path.Combine(root.Root, name);
			var types = new[] { ("SCENE", "txt", "scene"), ("FESCRIPT", "fes", "fes"), ("LOCALIZE", "txt", "loc"), ("", "txt", "etc") }
				.Select(t => $"{{\"tag\":\"{t.Item1}\",\"ext\":\"{t.Item2}\",\"sub\":[{{\"prefix\":\"\",\"path\":\"{name}/{t.Item3}\"}}]}}");
			Write("folder.json", "{\"dataTypes\":[" + string.Join(",", types) + "]}");
			Assert.True(FileManager.Instance.ReadInfoTable(name + "/folder.json"));
		}

		public void Write(string name, string text)
		{
			var path = Path.Combine(Dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllText(path, text);
		}

		public void Dispose()
		{
			FileManager.Instance.ReadInfoTable("config/folder.json");
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}
}
