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
		/// <summary>Loads config/keyset.yaml with the given text through InputTable, from a data folder of its own.</summary>
		internal static InputTable LoadKeyset(string yaml)
		{
			var root = Path.Combine(Path.GetTempPath(), "keyset-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "config"));
			var dataPath = Application.dataPath;
			try
			{
				Application.dataPath = root;
				PackageManager.Instance.SetRawFileDirectory("");
				System.IO.File.WriteAllText(Path.Combine(root, "config", "keyset.yaml"), yaml);
				var table = new InputTable();
				table.LoadTable();
				return table;
			}
			finally
			{
				Application.dataPath = dataPath;
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void KeysetYamlGivesTheAssignsAndAnEmptyOrMalformedOneTheDefaults()
		{
			// The first entry of a key wins; unknown keys are skipped, unknown assigns become Key.None.
			var table = LoadKeyset("table:\n  - key: Decide\n    assign: [Key.Z, InputGamepadButton.South, InputMouseButton.Left, NoSuch]\n"
				+ "  - key: Decide\n    assign: [Key.X]\n  - key: NoSuch\n    assign: [Key.Y]\n");
			Assert.Equal(new[] { InputTable.KEY.Decide }, table.KeyAssigns.Keys);
			Assert.Equal(new object[] { Key.Z, InputGamepadButton.South, InputMouseButton.Left, Key.None }, table.SearchAssign(InputTable.KEY.Decide));

			table = LoadKeyset("table: []\n");
			Assert.Contains(Key.Enter, table.KeyAssigns[InputTable.KEY.Decide]);

			// Malformed: the error with its line goes to the log.
			var error = Console.Error;
			var log = new StringWriter();
			Console.SetError(log);
			try { table = LoadKeyset("table:\n  - key: Decide\n    assign: [Key.Z\n  - key: Cancel\n"); }
			finally { Console.SetError(error); }
			Assert.Contains(Key.Enter, table.KeyAssigns[InputTable.KEY.Decide]);
			Assert.StartsWith("YAML(4)", log.ToString());
		}
	}
}
