using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DalraDor.Module;
using DalraDor.Module.FeScript;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace DalraDor.Tests.Runtime.FeScript
{
	/// <summary>
	/// The engine scene (as the host builds it, without ScriptFlow) over a game folder of its own: config/folder.json
	/// and the FES scripts a test writes.
	/// </summary>
	public sealed class FesEngine : IDisposable
	{
		readonly string game = Path.Combine(Path.GetTempPath(), "fes-" + Guid.NewGuid().ToString("N"));

		public FesEngine()
		{
			Write("config/folder.json", "{\"dataTypes\":[{\"tag\":\"CONFIG\",\"ext\":\"\",\"sub\":[{\"prefix\":\"\",\"path\":\"config\"}]},"
				+ "{\"tag\":\"SCENE\",\"ext\":\"txt\",\"sub\":[{\"prefix\":\"\",\"path\":\"scene\"}]},"
				+ "{\"tag\":\"FESCRIPT\",\"ext\":\"fes\",\"sub\":[{\"prefix\":\"\",\"path\":\"fes\"}]},"
				+ "{\"tag\":\"LUA\",\"ext\":\"lua\",\"sub\":[{\"prefix\":\"\",\"path\":\"lua\"}]},"
				+ "{\"tag\":\"IMAGE\",\"ext\":\"atx\",\"sub\":[{\"prefix\":\"\",\"path\":\"image\"}]},"
				+ "{\"tag\":\"TABLE\",\"ext\":\"\",\"sub\":[{\"prefix\":\"\",\"path\":\"table\"}]}]}");
			Write("scene/none.txt", "");
			EngineReset.Fresh();
			Host.GameHost.Build(game);
			PlayerLoop.RunFrame();
		}


		public void Write(string name, string text)
		{
			var path = Path.Combine(game, "DalraDor", name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllText(path, text);
		}

		public void Write(string name, byte[] data)
		{
			var path = Path.Combine(game, "DalraDor", name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllBytes(path, data);
		}

		/// <summary>Loads a script as ScriptFlow does: ModuleFeScript, then Initialize and Start of its player.</summary>
		public FeScriptPlayer Start(string name, string text)
		{
			Write("fes/" + name + ".fes", text);
			var task = (TaskFeScript)ModuleFeScript.FeScript.LoadScript(name);
			task.fesPlayer.Initialize(SystemData.ReferenceVram.Game, 1000);
			task.fesPlayer.Start();
			return task.fesPlayer;
		}

		public void Dispose()
		{
			EngineReset.Fresh();
			try { Directory.Delete(game, true); } catch (IOException) { }
		}
	}

	public class FeScriptCommandTests : IClassFixture<FesEngine>
	{
		readonly FesEngine engine;
		public FeScriptCommandTests(FesEngine engine) { this.engine = engine; }

		// Objects are made and moved, the script waits for the motion and for time, sets a variable and jumps. An unknown
		// command, an unknown object command and a line of an object name alone are passed over.
		[Fact]
		public void ScriptCreatesMovesWaitsSetsAndJumps()
		{
			var player = engine.Start("cmd", "#START\n\tcreate IMAGE img\n\tcreate STRING txt[2]\n\timg pos 10 20\n\ttxt[1] text hello\n"
				+ "\timg motion move 10 100 200\n\twaitmotion\n\timg getpos \\4 \\5\n\t\\1 = 1\n\twait 30\n\t\\0 = 5\n\tif \\0==5 goto NEXT\n\t\\0 = 6\n"
				+ "#NEXT\n\tnosuch 1 2\n\timg nosuch 5\n\timg\n\t\\2 = \\0 + 1\n\twait 600\n");
			var img = player.ObjectManager.GetObject("img") as FeScriptObjectImage;
			Assert.NotNull(img);
			Assert.Equal(2, player.ObjectManager.GetDimention("txt"));
			Assert.Equal(new Vector3(10, 20, 0), img.Status.Position);
			Host.GameHost.Run(5);
			Assert.Equal(0, player.GetPrivateVariable(1));
			Assert.NotEqual(new Vector3(10, 20, 0), img.Status.Position);
			Host.GameHost.Run(10);
			Assert.Equal(new Vector3(100, 200, 0), img.Status.Position);
			Assert.Equal((1, 100, 200), (player.GetPrivateVariable(1), player.GetPrivateVariable(4), player.GetPrivateVariable(5)));
			Assert.Equal(0, player.GetPrivateVariable(0));
			Host.GameHost.Run(35);
			Assert.Equal(5, player.GetPrivateVariable(0));
			Assert.Equal(6, player.GetPrivateVariable(2));
			Assert.Equal(new Vector3(100, 200, 0), img.Status.Position);
			Assert.Empty(PlayerLoop.Errors);
		}

		// A click on a button defined with its hit area on a plane runs its PUSH_L handler up to its wait, and the script goes
		// on where it was; any click, on the button or on the background button behind everything (reported as -1), ends
		// the key wait (the START block then loops back to it).
		// The pointer is where the host puts it, in window pixels from the bottom left: script y 100-140 is window y 580-620.
		[Fact]
		public void ClickedButtonRunsHandlerAndEndsKeyWait()
		{
			var player = engine.Start("btn", "#DEFINE\nPLANE pl\nBUTTON btn\n#OBJECT POS SIZE\npl 50,0 1280,720\n#OBJECT POS SIZE PRI PL\nbtn 50,100 200,40 10 pl\n"
				+ "#START\n\twaitkey\n\t\\0 = \\0 + 1\n\t\\2 = _CLICK_L_\n#btn.PUSH_L\n\t\\1 = \\1 + 1\n\twait 1\n");
			Host.GameHost.Run(3);
			Assert.Equal((0, 0), (player.GetPrivateVariable(0), player.GetPrivateVariable(1)));
			int id = player.ObjectManager.GetObject("btn").objectID;
			foreach (var (x, expected) in new[] { (50, (1, 0, -1)), (200, (2, 1, id)) })
			{
				var mouse = Mouse.current;
				mouse.Move(new Vector2(x, 600));
				mouse.leftButton.Press();
				Host.GameHost.Run(2);
				mouse.leftButton.Release();
				Host.GameHost.Run(3);
				Assert.Equal(expected, (player.GetPrivateVariable(0), player.GetPrivateVariable(1), player.GetPrivateVariable(2)));
			}
			Assert.Empty(PlayerLoop.Errors);
		}

		// The message window's NVSTRING lays its message out inside POS/SIZE (y downward, as every object's POS): two lines
		// of five fit the 100x40 area and show inside it on the screen; the third line, past its height, is laid out hidden.
		[Fact]
		public void NvStringLaysTheMessageOutInsideItsArea()
		{
			var player = engine.Start("nvs", "#DEFINE\nNVSTRING msg\n#OBJECT POS SIZE\nmsg 80,550 100,40\n"
				+ "#START\n\tmsg fontsize 20\n\tmsg text あいうえおかきくけこさしすせそ\n\tmsg draw\n\tgoto IDLE\n#IDLE\n\twait 1\n\tmsg endpos \\0 \\1\n");
			Host.GameHost.Run(3);
			Assert.Equal((90, 50), (player.GetPrivateVariable(0), player.GetPrivateVariable(1)));
			var chars = UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshPro>().Where(t => t.text != "").Select(t => t.transform.position).ToList();
			Assert.Equal(10, chars.Count);
			Assert.All(chars, c => Assert.True(c.x + 640 > 80 && c.x + 640 < 180 && 360 - c.y > 550 && 360 - c.y < 590, c.ToString()));
			Assert.Empty(PlayerLoop.Errors);
		}

		// A one-line if/else is followed by a false block-if (skipped to its endif) and, last, a block-if with no endif
		// (stepped into): the script goes on and never jumps back to its first line.
		[Fact]
		public void FalseBlockIfAfterOneLineIfElseSkipsItsBlock()
		{
			var player = engine.Start("ifelse", "#START\n\twait 1\n\t\\0 = \\0 + 1\n\tif \\0==1 \\1 = 1\n\telse \\1 = 2\n\tif \\0==5\n\t\\2 = 1\n\tendif\n"
				+ "\t\\3 = 1\n\tif \\0==5\n\twait 600\n");
			Host.GameHost.Run(5);
			Assert.Equal((1, 1, 0, 1), (player.GetPrivateVariable(0), player.GetPrivateVariable(1), player.GetPrivateVariable(2), player.GetPrivateVariable(3)));
		}

		// CHTABLE3 and BGTABLE2 images whose tables name them with the language macro show the current language's
		// picture and, after a change of language, the new one's.
		[Fact]
		public void TableImagesFollowTheLanguage()
		{
			engine.Write("config/Language.json", "{\"DefaultID\":1,\"languages\":[{\"id\":1,\"code\":22,\"text\":\"JP\",\"prefix\":\"jp\"},"
				+ "{\"id\":2,\"code\":10,\"text\":\"EN\",\"prefix\":\"en\"}]}");
			engine.Write("table/ch", "#_TOP_\nch_%LANG%\n");
			engine.Write("table/bg", "○,place,ch_%LANG%\n");
			engine.Write("image/ch_jp.atx", FileSystem.DataRoot.Buttons("ch_jp", 1, 100, 50, 0));
			engine.Write("image/ch_en.atx", FileSystem.DataRoot.Buttons("ch_en", 1, 200, 50, 0));
			var language = global::DalraDor.Config.ConfigData.Instance.Language;
			language.LoadLanguageSetting("config/Language.json");
			var player = engine.Start("tables", "#DEFINE\nCHTABLE3 ch\nBGTABLE2 bg\n#OBJECT TABLE IDN\nch ch 100\nbg bg 100\n"
				+ "#START\n\tch load 0\n\tbg load 0 0\n\twait 600\n");
			var images = new[] { "ch", "bg" }.Select(n => (FeScriptObjectCImage)player.ObjectManager.GetObject(n)).ToList();
			Assert.All(images, i => Assert.Equal(100, i.Size.x));
			Assert.True(language.ChangeLanguageFromID(2));
			player.ChangeLanguage();
			Assert.All(images, i => Assert.Equal(200, i.Size.x));
			Assert.Empty(PlayerLoop.Errors);
		}

		// An OBJECT block read back from the binary form of the blocks (which keeps no attribute) is passed over: Initialize
		// ends.
		[Fact]
		public void ObjectBlockWithoutAttributeEndsInitialize()
		{
			engine.Write("fes/noattr.fes", "#DEFINE\nIMAGE img\n#OBJECT POS\nimg 10,20\n#START\n\twait 600\n");
			var loaded = (TaskFeScript)ModuleFeScript.FeScript.LoadScript("noattr");
			var task = new TaskFeScript();
			task.Initialize(loaded.ScriptModel, new global::DalraDor.Script.LabelBlocks(loaded.LabelBlocks.Save()));
			var init = System.Threading.Tasks.Task.Run(() => task.fesPlayer.Initialize(SystemData.ReferenceVram.Game, 1000));
			Assert.True(init.Wait(10000));
			Assert.NotNull(task.fesPlayer.ObjectManager.GetObject("img"));
		}

		// A Lua UI run as the child script hands the code it exits with to _EXITCODE_. Closed by exitscript while open, or
		// after it closed itself, it loads again.
		[Fact]
		public void LuaUIChildExitCodeReachesExitCode()
		{
			engine.Write("lua/UI/quit.jsonc", "{ \"default\": {}, \"file\": {} }");
			engine.Write("lua/UI/quit.lua", "function onLoad() local n = cs.getFlag(101) + 1 cs.setFlag(101, n) if n > 1 then cs.exit(5 + n) end end\n");
			var player = engine.Start("uiexit", "#START\n\texecscript lua quit\n\twait 3\n\t\\0 = _EXITCODE_\n\texitscript\n"
				+ "\texecscript lua quit\n\twait 3\n\t\\1 = _EXITCODE_\n\texitscript\n\texecscript lua quit\n\twait 3\n\t\\2 = _EXITCODE_\n\twait 600\n");
			Host.GameHost.Run(18);
			Assert.Equal((-1, 7, 8), (player.GetPrivateVariable(0), player.GetPrivateVariable(1), player.GetPrivateVariable(2)));
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
