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
				var to = Path.Combine(game, "DalraDor", Path.GetRelativePath(sample, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				System.IO.File.Copy(f, to);
			}
			EngineReset.Fresh();
			Console.SetOut(log);
		}

		/// <summary>Writes a file under the data root (DalraDor/), replacing the sample's.</summary>
		public void Write(string path, string text)
		{
			path = Path.Combine(game, "DalraDor", path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllText(path, text);
		}

		/// <summary>A config file the engine saved (savedata/, with its hash), as text.</summary>
		protected string Saved(string name) => System.Text.Encoding.UTF8.GetString(new Utility.BinaryFile(Path.Combine(game, "savedata", name)).LoadWithHash());

		static string Sample([CallerFilePath] string src = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(src), "../../../../sample/DalraDor"));

		/// <summary>
		/// Runs frames (at most 300) until the scene's message window shows a message other than the given one, then 30 more
		/// for it to be drawn. (ModuleDalraDor2.DalraDor2 is the last engine's until this one's modules are set up.)
		/// </summary>
		protected static string NextMessage(string shown = "")
		{
			string Message() => DalraDor.Instance.isModuleInitialized ? ModuleDalraDor2.DalraDor2.cs2Player?.GetCs2Data().messageWindow.currentMessage ?? "" : "";
			for (int f = 0; f < 300 && (Message() == "" || Message() == shown); f++) PlayerLoop.RunFrame();
			for (int f = 0; f < 30; f++) PlayerLoop.RunFrame();
			return Message();
		}


		public virtual void Dispose()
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
