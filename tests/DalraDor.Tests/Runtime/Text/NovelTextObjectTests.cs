using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DalraDor.File;
using DalraDor.Tests.FileSystem;
using DalraDor.Text;
using TMPro;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Text
{
	[Collection("PackageManager")]
	public class NovelTextObjectTests : IDisposable
	{
		// A plane left by an earlier test would make the DalraDor object in this test's frame, and its Awake opens the
		// packages at its own data path; this test's objects would do the same in a later test's frame. Each gets a scene of its own.
		public NovelTextObjectTests(DataRoot data) { PlayerLoop.Reset(); }
		public void Dispose() => PlayerLoop.Reset();

		[Fact]
		public void RubyLineAndEmojiBecomeTextObjectsUnderTheNovelLayer()
		{
			var body = TextMeshProFontTests.Add("novel-body", "novel-body", false, -100).Asset;
			var ruby = TextMeshProFontTests.Add("novel-ruby", "novel-ruby", true, -100).Asset;
			TextMeshProFontTests.Add("novel-late", "novel-late", false, 5);
			PlayerLoop.RunFrame();  // fonts register at Start; the lowest priority of each kind is the default
			EmojiManager.Instance.Add("★", FileManager.Instance.ReadAtxImage("IMAGE", "ev01a"), "ev01,a,2", 1);
			// Initialize would park released emoji under the engine's reuse object; without the engine, one of its own.
			typeof(EmojiManager).GetField("ReuseObject", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(EmojiManager.Instance, new GameObject("Emoji"));

			var layer = new NovelLayer();
			layer.SetTextArea(new Vector2(0, 0), new Vector2(800, 300));
			layer.SetText("[漢字/かんじ]と★");

			var objects = new List<IFontText>();
			for (IFontText o; (o = layer.GetTextObject(objects.Count)) != null;) objects.Add(o);
			// The body line is made first, then its ruby line.
			Assert.Equal("漢字と★かんじ", string.Concat(objects.Select(o => o.Text)));
			Assert.IsType<FontTextEmoji>(objects[3]);
			Assert.All(objects.Where((o, i) => i != 3), o => Assert.IsType<TextMeshProText>(o));
			TMP_FontAsset FontOf(IFontText o) => ((TextMeshProText)o).BaseGameObject.GetComponent<TextMeshPro>().font;
			Assert.Equal(new[] { body, body, body, ruby, ruby, ruby }, objects.Where((o, i) => i != 3).Select(FontOf));
			Assert.Equal((26, 12), (objects[0].FontSize, objects[4].FontSize));

			// Each follows the last along the line; the ruby sits above its base, centred over it.
			Assert.True(objects[0].Position.x < objects[1].Position.x && objects[2].Position.x < objects[3].Position.x);
			Assert.True(objects[4].Position.y < objects[0].Position.y);
			Assert.Equal(objects[0].Position.x + objects[1].Position.x, objects[4].Position.x + objects[6].Position.x, 3);
			Assert.Equal(objects[5].Position.x - objects[4].Position.x, objects[6].Position.x - objects[5].Position.x, 3);
			// Text objects hang under the layer's game object; the y axis is flipped for the scene.
			var tmp = (TextMeshProText)objects[1];
			Assert.Same(layer.BaseGameObject.transform, tmp.BaseGameObject.transform.parent);
			Assert.Equal(-objects[1].Position.y, tmp.BaseGameObject.transform.localPosition.y);
			layer.Dispose();  // here, not in the finalizer thread
		}

		// CS2 escapes with a parameter set what follows them: colour (\c back to the layer's), size, ruby size, and hold
		// (\w on the text's time line, where a character takes its width; \wf in frames of 1/60 s at the text speed).
		[Fact]
		public void ParameterEscapesSetColourSizeAndTimingOfWhatFollows()
		{
			TextMeshProFontTests.Add("novel-body", "novel-body", false, -100);
			PlayerLoop.RunFrame();
			var layer = new NovelLayer();
			layer.SetTextArea(new Vector2(0, 0), new Vector2(800, 300));
			layer.SetColor(new Color32(255, 255, 255, 255));
			layer.SetTextSpeed(0.01f);
			layer.SetText("白\\c0xFF0000赤\\c黒\\f40大\\w30待\\wf6つ\\fr20[字/じ]");

			var objects = Enumerable.Range(0, 8).Select(layer.GetTextObject).ToList();
			Assert.Equal("白赤黒大待つ字じ", string.Concat(objects.Select(o => o.Text)));
			Assert.Equal(new[] { "FFFFFF", "FF0000", "FFFFFF" }, objects.Take(3).Select(o => $"{o.Color.r:X2}{o.Color.g:X2}{o.Color.b:X2}"));
			Assert.Equal(new[] { 26, 26, 26, 40, 40, 40, 40, 20 }, objects.Select(o => o.FontSize));
			var time = Enumerable.Range(0, 6).Select(i => layer.GetTextChar(0, i).OffsetTime).ToArray();
			Assert.Equal((26f, 40f + 30f), (time[3] - time[2], time[4] - time[3]));
			Assert.Equal(40f + 10f, time[5] - time[4], 3);
			layer.Dispose();
		}

		// Characters laid out past the area's height are hidden, and stay hidden when the text offset is set again.
		[Fact]
		public void CharactersPastTheAreaHeightStayHiddenAfterAnOffset()
		{
			TextMeshProFontTests.Add("novel-body", "novel-body", false, -100);
			PlayerLoop.RunFrame();
			var layer = new NovelLayer();
			layer.SetTextArea(new Vector2(0, 0), new Vector2(800, 60));
			layer.SetText("一\\n二\\n三\\n四\\n五");

			bool[] Visible() => Enumerable.Range(0, 5).Select(r => ((NovelLayoutChar)layer.GetTextChar(r, 0)).IsVisible).ToArray();
			var atLayout = Visible();
			Assert.Contains(false, atLayout);
			layer.SetTextOffsetPosition();
			Assert.Equal(atLayout, Visible());
			layer.Dispose();
		}
	}
}
