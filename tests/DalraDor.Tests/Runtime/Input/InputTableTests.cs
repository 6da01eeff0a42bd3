using System;
using System.IO;
using DalraDor.File;
using DalraDor.Input;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace DalraDor.Tests.Runtime.Input
{
	public class InputTableTests
	{
		[Fact]
		public void KeysetYamlGivesTheAssignsAndAnEmptyOneTheDefaults()
		{
			var root = Path.Combine(Path.GetTempPath(), "keyset-" + Guid.NewGuid().ToString("N"));
			var yaml = Path.Combine(root, "config", "keyset.yaml");
			Directory.CreateDirectory(Path.GetDirectoryName(yaml));
			var dataPath = Application.dataPath;
			try
			{
				Application.dataPath = root;
				PackageManager.Instance.SetRawFileDirectory("");
				// The first entry of a key wins; unknown keys are skipped, unknown assigns become Key.None.
				System.IO.File.WriteAllText(yaml, "table:\n  - key: Decide\n    assign: [Key.Z, InputGamepadButton.South, InputMouseButton.Left, NoSuch]\n"
					+ "  - key: Decide\n    assign: [Key.X]\n  - key: NoSuch\n    assign: [Key.Y]\n");
				var table = new InputTable();
				table.LoadTable();
				Assert.Equal(new[] { InputTable.KEY.Decide }, table.KeyAssigns.Keys);
				Assert.Equal(new object[] { Key.Z, InputGamepadButton.South, InputMouseButton.Left, Key.None }, table.SearchAssign(InputTable.KEY.Decide));

				System.IO.File.WriteAllText(yaml, "table: []\n");
				table = new InputTable();
				table.LoadTable();
				Assert.Contains(Key.Enter, table.KeyAssigns[InputTable.KEY.Decide]);
			}
			finally
			{
				Application.dataPath = dataPath;
				Directory.Delete(root, true);
			}
		}
	}
}
