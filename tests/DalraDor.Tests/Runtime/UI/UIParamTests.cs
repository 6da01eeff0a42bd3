using System;
using System.Collections.Generic;
using DalraDor.Host;
using DalraDor.Tests.FileSystem;
using DalraDor.Tests.Runtime.Config;
using DalraDor.UI;
using DalraDor.Utility;
using DalraDor.Value;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.UI
{
	public class UIParamTests
	{
		// A Lua-UI .jsonc entry: each "array" element starts from the parsed parent; ids take "1,3-5".
		[Fact]
		public void JsoncEntryGivesParentAndChildParams()
		{
			var node = ParserJson.ParseJson(@"{ // title buttons
				""layer"": ""UI"", ""id"": ""1,3-5"", ""pos"": ""10 20"", ""pri"": 5, /* children */
				""array"": [ { ""file"": ""a"" }, { ""file"": ""b"", ""pos"": ""1 2 3"" }, ] }");
			var param = UIParam.CreateFromNode(node);

			Assert.Equal(new[] { 1, 3, 4, 5 }, param.IDs);
			Assert.Equal(new Vector3(10, 20, 0), param.Position);
			Assert.Equal(2, param.ChildParams.Length);
			Assert.Equal(("UI", "a", 5, new Vector3(10, 20, 0)), (param.ChildParams[0].ParentLayerName, param.ChildParams[0].FileName, param.ChildParams[0].Priority, param.ChildParams[0].Position));
			Assert.Equal(("b", new Vector3(1, 2, 3)), (param.ChildParams[1].FileName, param.ChildParams[1].Position));
		}

		[Theory]
		[InlineData(@"{ ""layer"": ""UI"", ""unknown"": 1 }")]
		[InlineData(@"{ ""pos"": ""10"" }")]
		[InlineData(@"{ ""array"": [ { ""array"": [] } ] }")]
		public void BadEntryIsRejected(string json)
		{
			Assert.Null(UIParam.CreateFromNode(ParserJson.ParseJson(json)));
		}
	}

	/// <summary>A Lua UI (UI/menu.jsonc + UI/menu.lua) loaded by the Lua main script and clicked through the host's 2D camera.</summary>
	public sealed class LuaUITests : SampleGame
	{
		// A click on button two closes the menu with exit code 2; its task leaves the "UI" group, so the main script opens it
		// again, and the pointer moving off the closed menu's button reaches the new menu.
		[Fact]
		public void ClickOnEachButtonRunsItsOnClickAndOutsideOnCancelTwice()
		{
			Write("config/BootScript.json", "{ \"main\": \"lua\" }");
			Write("lua/main.lua", "function Start()\n for i = 1, 2 do\n  ui.load('menu')\n  while ui.getActive('menu') ~= nil do cs.waitFrame(1) end\n end\n while true do cs.waitFrame(1) end\nend\n");
			// The buttons are 1200x180 in 4 states: one covers screen y 0-180 (window y 720-540), two y 300-480 (window 420-240).
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(game, "DalraDor/image/btn.atx"), DataRoot.Buttons("btn", 1, 1200, 180, 0));
			Write("lua/UI/menu.jsonc", "{ \"default\": { \"layer\": \"base\", \"disp\": true, \"id\": \"100-103\" }, \"file\": { \"win\": \"btn\" }, \"layerTree\": { \"base\": {} },\n"
				+ " \"button\": { \"one\": { \"file\": \"win\" }, \"two\": { \"file\": \"win\", \"pos\": \"0 300\" } } }");
			Write("lua/UI/menu.lua", "function onLoad() cs.setEvent('onCancel', function(e) cs.setFlag(100, 9) end) end\n"
				+ "function one.onClick() cs.setFlag(100, 1) end\nfunction two.onClick() cs.setFlag(100, 2) cs.exit(2) end\n");
			GameHost.Build(game);
			GameHost.Run(15);
			for (int open = 0; open < 2; open++)
			{
				var menu = Assert.IsType<LuaContainerUI>(UIManager.GetManager("lua")["menu"]);
				foreach (var (y, flag) in new[] { (700f, 1), (100f, 9), (340f, 2) })
				{
					var input = new Dictionary<int, List<Action>>();
					GameHost.QueueClick(input, 1, new Vector2(600, y));
					GameHost.Run(5, input);
					Assert.Equal(flag, VariableData.Instance.Data.IntVariable[100]);
				}
				Assert.Equal(2, menu.Task.ExitCode);
			}
			Assert.Empty(PlayerLoop.Errors);
		}

		// While a scene plays, its full-screen scene button lies under the menu too; the menu's button still takes the click.
		[Fact]
		public void ButtonOverTheSceneButtonTakesTheClick()
		{
			Write("config/BootScript.json", "{ \"main\": \"lua\" }");
			Write("lua/main.lua", "function Start()\n ui.load('menu')\n while true do cs.waitFrame(1) end\nend\n");
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(game, "DalraDor/image/btn.atx"), DataRoot.Buttons("btn", 1, 1200, 180, 0));
			Write("lua/UI/menu.jsonc", "{ \"file\": { \"win\": \"btn\" }, \"layerTree\": { \"base\": {} },\n"
				+ " \"button\": { \"one\": { \"file\": \"win\", \"layer\": \"base\", \"disp\": true, \"id\": \"100-103\" } } }");
			Write("lua/UI/menu.lua", "function one.onClick() cs.setFlag(100, 1) end\n");
			GameHost.Build(game);
			GameHost.Run(15);
			Cs2InputManager.Instance.EnableSceneButton(true);

			var input = new Dictionary<int, List<Action>>();
			GameHost.QueueClick(input, 1, new Vector2(600, 700));
			GameHost.Run(5, input);
			Assert.Equal(1, VariableData.Instance.Data.IntVariable[100]);
			Assert.Empty(PlayerLoop.Errors);
		}

		// A menu with no "default" node loads; its onLoad defines a button from plain parameters and hides the other one.
		[Fact]
		public void UIWithoutDefaultLoadsAndHideHidesItsButton()
		{
			Write("config/BootScript.json", "{ \"main\": \"lua\" }");
			Write("lua/main.lua", "function Start()\n ui.load('menu')\n while true do cs.waitFrame(1) end\nend\n");
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(game, "DalraDor/image/btn.atx"), DataRoot.Buttons("btn", 1, 1200, 180, 0));
			Write("lua/UI/menu.jsonc", "{ \"file\": { \"win\": \"btn\" }, \"layerTree\": { \"base\": {} },\n"
				+ " \"button\": { \"one\": { \"file\": \"win\", \"layer\": \"base\", \"disp\": true, \"id\": \"100-103\" } } }");
			Write("lua/UI/menu.lua", "function onLoad()\n ui.defineButton('two', { file = 'win', layer = 'base', disp = true, id = '100-103', pos = { 0, 300 } })\n ui.hide('one')\nend\n");
			GameHost.Build(game);
			GameHost.Run(15);

			var menu = Assert.IsType<LuaContainerUI>(UIManager.GetManager("lua")["menu"]);
			Assert.Equal((false, true), (((IObjectUI)menu.GetFromName("one")).BaseLayer.IsDisplay, ((IObjectUI)menu.GetFromName("two")).BaseLayer.IsDisplay));
			Assert.Empty(PlayerLoop.Errors);
		}
	}
}
