using DalraDor.Text;
using UnityEngine;
using Xunit;

namespace DalraDor.Tests.Runtime.Text
{
	public class TextMeshProFontTests
	{
		/// <summary>A scene font (blank asset) that registers at its Start.</summary>
		internal static TextMeshProFont Add(string key, string name, bool isRubi, int priority)
		{
			var font = new GameObject(name).AddComponent<TextMeshProFont>();
			(font.DisplayName, font.FontKeyName, font.IsRubi, font.Priority, font.Asset) = (name, key, isRubi, priority, new TMPro.TMP_FontAsset());
			return font;
		}

		[Fact]
		public void FontsRegisterAtStartIntoOneSetPerKey()
		{
			var late = Add("set-a", "A late", false, 50);
			var body = Add("set-a", "A", false, 40);
			var ruby = Add("set-a", "A ruby", true, 40);
			var only = Add("set-b", "B", false, 60);
			Assert.Null(TextMeshProFontManager.Instance["set-a"]);
			PlayerLoop.RunFrame();

			// Within a set the lower priority wins; a set without a ruby font sets ruby in its body font.
			var a = TextMeshProFontManager.Instance["set-a"];
			Assert.Equal((body, ruby, "A"), (a.TextFont, a.RubiFont, a.DisplayName));
			Assert.Same(only, TextMeshProFontManager.Instance["set-b"].RubiFont);
			Assert.NotSame(late, TextMeshProFontManager.Instance.DefaultFont);
			Assert.Null(TextMeshProFontManager.Instance["none"]);
		}
	}
}
