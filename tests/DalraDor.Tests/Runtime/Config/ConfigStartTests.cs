using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DalraDor.Host;
using DalraDor.Module;
using DalraDor.Module.DalraDor2;
using DalraDor.Module.FeScript;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Config
{
	/// <summary>A temp copy of sample/ with fresh engine singletons (as a new process has), for tests that boot the host.</summary>
	public abstract class SampleGame : IDisposable
	{
		protected readonly string game = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")[..8]);
		readonly TextWriter console = Console.Out;
		protected readonly StringWriter log = new StringWriter();

		protected SampleGame()
		{
			var sample = Sample();
			foreach (var f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".cstx") && !f.EndsWith(".cslb")))
			{
				// Copied as bytes: the sample's ATX images and ogg are binary.
				var path = Path.Combine(game, "DalraDor", Path.GetRelativePath(sample, f));
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				System.IO.File.Copy(f, path);
			}
			EngineReset.Fresh();
			Console.SetOut(log);
		}

		/// <summary>Writes a file under the data root (DalraDor/), replacing the sample's.</summary>
		protected void Write(string path, string text)
		{
			path = Path.Combine(game, "DalraDor", path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllText(path, text);
		}

		static string Sample([CallerFilePath] string src = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(src), "../../../../sample/DalraDor"));


		public void Dispose()
		{
			Console.SetOut(console);
			EngineReset.Fresh();
			try { Directory.Delete(game, true); } catch (IOException) { }
		}
	}

	/// <summary>Malformed start-up config files through the code that reads them at boot.</summary>
	public sealed class ConfigStartTests : SampleGame
	{
		[Fact]
		public void MalformedModuleYamlFallsBackToBothModules()
		{
			// Read as written it would set up FeScript alone: unreadable, it is as if there were none.
			Write("config/module.yaml", "FeScript: [\n");
			GameHost.Build(game);
			GameHost.Run(10);

			Assert.True(DalraDor.Instance.isModuleInitialized);
			Assert.All(new object[] { ModuleManager.Instance.GetModule<ModuleDalraDor2>(), ModuleManager.Instance.GetModule<ModuleFeScript>() }, Assert.NotNull);
			Assert.IsType<TaskFeScript>(ScriptFlow.Instance.MainTask);
			Assert.Empty(PlayerLoop.Errors);
		}

		[Fact]
		public void MalformedBootScriptIsLoggedAndStartsNoTask()
		{
			Write("config/BootScript.json", "{ \"title\": \"fes\" ");
			GameHost.Build(game);
			GameHost.Run(10);

			Assert.True(DalraDor.Instance.isModuleInitialized);
			Assert.Null(ScriptFlow.Instance.MainTask);
			Assert.Contains("BootScript.json に書式エラーがあります", log.ToString());
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
