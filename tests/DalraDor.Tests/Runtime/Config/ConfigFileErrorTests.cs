using System;
using System.IO;
using DalraDor.File;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Config
{
	/// <summary>Malformed config files through the callers of the JSON/YAML parsers that are in the build.</summary>
	public class ConfigFileErrorTests
	{
		[Fact]
		public void MalformedKeysetYamlStopsTheLoadWithItsLine()
		{
			var root = Path.Combine(Path.GetTempPath(), "keyset-bad-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "config"));
			var dataPath = Application.dataPath;
			try
			{
				Application.dataPath = root;
				PackageManager.Instance.SetRawFileDirectory("");
				System.IO.File.WriteAllText(Path.Combine(root, "config", "keyset.yaml"), "table:\n  - key: Decide\n    assign: [Key.Z\n  - key: Cancel\n");
				var e = Assert.Throws<FormatException>(() => new InputTable().LoadTable());
				Assert.StartsWith("YAML(4)", e.Message);
			}
			finally
			{
				Application.dataPath = dataPath;
				Directory.Delete(root, true);
			}
		}
	}
}
