namespace DalraDor.Text
{
	/// <summary>
	/// The fonts of one key name: one for body text and one for ruby. As in the manager, the lower
	/// Priority wins; a set without a ruby font sets its ruby in the body font.
	/// </summary>
	public class TextMeshProFontSet
	{
		private TextMeshProFont textFont;
		private TextMeshProFont rubiFont;

		public TextMeshProFont TextFont => textFont ?? rubiFont;
		public TextMeshProFont RubiFont => rubiFont ?? textFont;
		public string DisplayName => TextFont.DisplayName;
		public string FontKeyName => TextFont.FontKeyName;

		public void Add(TextMeshProFont font)
		{
			if (font.IsRubi)
			{
				if (rubiFont == null || rubiFont.Priority > font.Priority) rubiFont = font;
			}
			else if (textFont == null || textFont.Priority > font.Priority)
			{
				textFont = font;
			}
		}
	}
}
