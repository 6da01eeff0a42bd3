/*
 * Lays out novel text through the LayoutTextRect base and gives each laid-out character its own
 * font text object. Add marks the text as animating and hands it to the base. The base calls
 * CreateTextChar, SetEscapeCharacter and AfterNormalizePosition; these apply the current colour,
 * size and wait state, then allocate the objects and set each character's start time and
 * visibility. Update advances each character's animation, Flush ends it, and Clear returns all
 * objects to their managers. Offset and bounds changes re-run the visibility check on every
 * character.
 */
using System;
using System.Collections.Generic;
using ModeTypeCS2 = DalraDor.Text.SeparateEscapeCS2.ModeTypeCS2;

namespace DalraDor
{
    public class NovelLayoutText : global::DalraDor.Text.LayoutTextRect
    {
        private NovelLayer OwnerLayer;
        private List<global::DalraDor.Text.IFontText> TextObjects;
        /// <summary>
        /// Start time given to newly laid-out characters. ResetBaseTime moves it to CurrentTime,
        /// and Clear sets it back to 0.
        /// </summary>
        private float BaseWaitTime;
        private float extraFontSize;

		TextMeshProTextManager TextManager;
		EmojiManager EmojiManager;
		UnityEngine.Color32 Color;
		UnityEngine.Color32 DefaultColor;
		UnityEngine.Color32 OutlineColor;
		/// <summary>
		/// Characters that turn on first-character indent when they open the text.
		/// </summary>
		List<char> ControlIndentList;
		/// <summary>
		/// Characters for which CheckIndentTarget returns false.
		/// </summary>
		List<char> IndentTargetList;
		global::DalraDor.Text.TextMeshProFont TextFont;
		global::DalraDor.Text.TextMeshProFont RubiFont;

		public NovelLayoutText(NovelLayer ownerLayer)
		{
			OwnerLayer = ownerLayer;
			TextObjects = new List<global::DalraDor.Text.IFontText>();
			ControlIndentList = new List<char>();
			IndentTargetList = new List<char>();
			Initialize();
		}

		public override void Dispose()
		{
			Clear();
			TextManager?.Dispose();
			TextManager = null;

			base.Dispose();
		}

		~NovelLayoutText()
		{
			this.Dispose();
		}

		/// <summary>
		/// Negative indexes count from the end. With 3 objects, -1 gives index 2 and -4 gives null.
		/// An index of 3 or more also gives null.
		/// </summary>
		public global::DalraDor.Text.IFontText this[int index]
		{
			get
			{
				var count = TextObjects.Count;
				if (count > 0)
				{
					if (index < 0)
					{
						index += count;
						if (0 <= index)
						{
							return TextObjects[index];
						}
					}
					else if (index < count)
					{
						return TextObjects[index];
					}
				}
				return null;
			}
		}

		public int Count => TextObjects.Count;

		public UnityEngine.Vector3 OffsetPosition { get; private set; }
		public UnityEngine.Bounds TextBounds { get; private set; }
		public float OffsetTimeRatio { get; set; }
		public bool IsAnimate { get; private set; }
		public bool IsAutoLineFeed { get; set; }

		protected override global::DalraDor.Text.TextSeparator GetDefaultTextSeparator()
		{
			return new global::DalraDor.Text.TextSeparatorCS2();
		}

		protected override global::DalraDor.Text.LayoutFontSize GetDefaultLayoutFontSize()
		{
			return new global::DalraDor.Text.LayoutFontSizeDalraDor();
		}

		void Initialize()
		{
			this.EmojiManager = EmojiManager.Instance;
			this.TextManager = new TextMeshProTextManager();
			this.textSeparator = new global::DalraDor.Text.TextSeparatorCS2();

			var tmproManager = TextMeshProFontManager.Instance;
			TextFont = tmproManager.DefaultFont;
			RubiFont = tmproManager.DefaultRubiFont;
		}

		/// <summary>
		/// An unknown key leaves both fonts unchanged.
		/// </summary>
		public void SetFont(string fontKeyName)
		{
			var tmproManager = global::DalraDor.TextMeshProFontManager.Instance;
			var fontSet = tmproManager[fontKeyName];
			if (null != fontSet)
			{
				this.TextFont = fontSet.TextFont;
				this.RubiFont = fontSet.RubiFont;
			}
		}

		/// <summary>
		/// Text known to EmojiManager gets an emoji object, and anything else gets a TextMeshPro
		/// object. Every object is tracked so that Clear can return it.
		/// </summary>
		global::DalraDor.Text.IFontText AllocText(string text)
		{
			global::DalraDor.Text.IFontText textObject;
			if (this.EmojiManager.Exist(text)) {
				textObject = this.EmojiManager.AllocText();
			} else {
				textObject = this.TextManager.AllocText();
			}
			textObject.SetParentLayer(this.OwnerLayer);
			TextObjects.Add(textObject);
			return textObject;
		}


		/// <summary>
		/// Objects of any other type are not returned to a manager.
		/// </summary>
		void ReleaseText(global::DalraDor.Text.IFontText textObject)
		{
			if (textObject is global::DalraDor.Text.FontTextEmoji emoji) {
				this.EmojiManager.ReleaseText(emoji);
			} else if (textObject is global::DalraDor.Text.TextMeshProText tmproText) {
				this.TextManager.ReleaseText(tmproText);
			}
        }

		public void Update(float deltaTime)
        {
			// True after the loop if any character is still animating.
			bool isAnimate = false;
			foreach (var line in TextLines)
            {
				foreach (NovelLayoutChar layoutChar in line.LineText)
				{
					layoutChar.Update(deltaTime);
					isAnimate |= layoutChar.IsAnimate;
				}
			}
			this.IsAnimate = isAnimate;
		}

		/// <summary>
		/// A default Bounds means no bounds clipping, so every character within Width/Height is visible. Otherwise only
		/// characters whose position lies inside the bounds are shown.
		/// </summary>
		void UpdateBounds()
		{
			var bounds = this.TextBounds;
			bool isValidBounds = (bounds != default);
			float maxSize = this.IsVertical ? Width : Height;

			foreach (var line in TextLines)
			{
				foreach (NovelLayoutChar layoutChar in line.LineText)
				{
					var textObject = layoutChar.FontText;
					textObject.SetOffsetPosition(this.OffsetPosition);

					bool isVisible = layoutChar.IsVisible;
					// A character shows only if it is inside valid bounds (or the bounds are
					// default) and its vertical-layout X or horizontal-layout Y is within Width or
					// Height. With Height 300, a character at Y 320 is hidden.
					bool canVisible = ((isValidBounds) ? (bounds.Contains(textObject.Position)) : true)
						&& (this.IsVertical ? layoutChar.PositionX : layoutChar.PositionY) <= maxSize;
					// Only a change is written to IsVisible.
					if (isVisible != canVisible)
					{
						layoutChar.IsVisible = canVisible;
					}
				}
			}
		}

		public void SetTextOffsetPosition(UnityEngine.Vector3 position = default)
		{
			this.OffsetPosition = position;
			UpdateBounds();
		}

		public void SetTextOffsetLine(int col, int line)
		{
			UnityEngine.Vector3 pos;
			pos.x = TextFontSize * col;
			pos.y = LineFeedSpace * line;
			pos.z = 0f;
			SetTextOffsetPosition(pos);
		}

		public void SetTextBounds(UnityEngine.Bounds bounds = default)
		{
			TextBounds = bounds;
			UpdateBounds();
		}

		public void SetTextSpeed(float waitTime = 0.001f)
		{
			// Sets the time ratio that characters laid out later get in SetTime. WaitFrame escapes
			// also divide by it.
			OffsetTimeRatio = waitTime;
		}

		/// <summary>
		/// Objects are released before the list is cleared and before base.Clear. BaseWaitTime
		/// resets so the next text starts its timing from zero, and a colour set by an escape ends.
		/// </summary>
		public override void Clear()
		{
			foreach (var textObject in TextObjects)
			{
				ReleaseText(textObject);
			}
			TextObjects.Clear();

			this.IsAnimate = false;
			base.Clear();

			BaseWaitTime = 0f;
			Color = DefaultColor;
		}

		public override void Add(string text)
		{
			// Set before the base lays the text out.
			this.IsAnimate = true;
			base.Add(text);
		}

		public void Flush()
		{
			foreach (var line in TextLines)
            {
				foreach (NovelLayoutChar layoutChar in line.LineText)
				{
					// Hidden characters are not flushed, but IsAnimate is cleared anyway.
					if (layoutChar.IsVisible)
						layoutChar.Flush();
				}
			}
			this.IsAnimate = false;
		}

		public void ResetBaseTime()
		{
			UnityEngine.Debug.Log($"NovelWaitTime {BaseWaitTime} -> {CurrentTime}");
			BaseWaitTime = CurrentTime;
		}

		protected override global::DalraDor.Text.LayoutTextChar CreateTextChar(string text, float fontSize)
        {
            // Body characters use the current text font's asset. Ruby characters are made without
            // one.
            var layoutChar = new NovelLayoutChar(text, fontSize, this.TextFont.Asset);
            // Takes the current Color, so a colour escape affects only the characters after it.
            layoutChar.SetColor(Color);
            layoutChar.SetOutlineColor(OutlineColor);
            return layoutChar;
		}

		protected override global::DalraDor.Text.LayoutTextChar CreateRubiChar(string text, float fontSize)
		{
            var layoutChar = new NovelLayoutChar(text, fontSize);
            layoutChar.SetColor(Color);
            layoutChar.SetOutlineColor(OutlineColor);
            return layoutChar;
		}

		protected override void ControlIndent(string text)
		{
			// Checked only before any object is allocated, that is, for the first text after
			// Clear.
			if (0 == TextObjects.Count && text.Length > 0)
			{
				char indentCh = text[0];
				if (ControlIndentList.Contains(indentCh))
				{
					IsFirstCharIndent = true;
				}
			}
		}

		protected override bool CheckIndentTarget(string text)
		{
			if (text.Length > 0)
			{
				char indentCh = text[0];
				if (IndentTargetList.Contains(indentCh))
				{
					return false;
				}
			}
			return true;
		}

		protected override bool IsTextEndFeed(LinkedList<global::DalraDor.Text.SeparateBase> separatedTexts)
		{
			// A trailing "@" or "n" escape stops the automatic line feed. In every other case
			// IsAutoLineFeed decides.
			var node = separatedTexts.Last;
			if (node != null)
			{
				if (node.Value is global::DalraDor.Text.SeparateEscape escape)
				{
					var text = escape.EscapeText;
					if (text == "@")
						return false;

					if (text == "n")
						return false;
				}
			}
			return IsAutoLineFeed;
		}

		/// <summary>
		/// Runs once the base has fixed the positions of a line. Each character gets a fresh object
		/// here, with the ruby font for ruby lines.
		/// </summary>
		protected override void AfterNormalizePosition(global::DalraDor.Text.LayoutTextLine textLine, bool isRubi = false)
		{
			float maxSize = this.IsVertical ? Width : Height;

			foreach (var layoutChar in textLine.LineText)
			{
				var px = layoutChar.PositionX;
				var py = layoutChar.PositionY;
				var fontSize = layoutChar.FontWidth + extraFontSize;
				var ch = layoutChar.Text;

				var textObject = AllocText(ch);
				if (textObject is global::DalraDor.Text.TextMeshProText tmproText)
				{
					tmproText.SetFont(isRubi ? RubiFont : TextFont);
				}
				// Font width plus extraFontSize, with the fraction dropped.
				textObject.SetFontSize((int)fontSize);
				textObject.SetText(ch);
				textObject.SetBasePosition(new UnityEngine.Vector3(px, py, 0f));
				textObject.SetOffsetPosition(this.OffsetPosition);

				NovelLayoutChar novelChar = (NovelLayoutChar)layoutChar;
				novelChar.SetFontText(textObject);
				novelChar.SetOutlineColor(this.OutlineColor);
				// Reveal timing comes from BaseWaitTime and OffsetTimeRatio at the moment of
				// layout.
				novelChar.SetTime(BaseWaitTime, OffsetTimeRatio);

				var bounds = TextBounds;
				var isVisible = ((bounds == default) || (bounds.Contains(textObject.Position)));
				var testSize = this.IsVertical ? px : py;
				// Same rule as UpdateBounds, applied at creation time.
				novelChar.IsVisible = isVisible && testSize <= maxSize;
			}
		}

		/// <summary>
		/// Parameter escapes change what follows them: \f40 the size, \fr20 the ruby size,
		/// \c0xFF0000 the colour (\c goes back to the one ChangeColor set), \w30 and \wf30 hold
		/// the characters back by 30 on the text's time line (where a character takes its width) and
		/// by 30 frames of 1/60 s.
		/// </summary>
		protected override void SetEscapeCharacter(global::DalraDor.Text.SeparateEscape escapeText, global::DalraDor.Text.LayoutTextLine textLine)
		{
			// Escapes that are not the CS2 kind give a parameter of 0.
			int param = (escapeText as global::DalraDor.Text.SeparateEscapeCS2)?.Param ?? 0;
			switch ((ModeTypeCS2)escapeText.Mode)
			{
				case ModeTypeCS2.FontSize:
					TextFontSize = param;
					break;
				case ModeTypeCS2.RubiSize:
					RubiFontSize = param;
					SetRubiOffset();
					break;
				case ModeTypeCS2.FontColor:
					// Parameter 0xFF8000 becomes red 255, green 128, blue 0, fully opaque.
					Color = new UnityEngine.Color32((byte)(param >> 16), (byte)(param >> 8), (byte)param, 255);
					break;
				case ModeTypeCS2.ColorDefault:
					Color = DefaultColor;
					break;
				case ModeTypeCS2.Wait:
				case ModeTypeCS2.WaitFrame:
					// Wait adds the parameter as is. WaitFrame with 30 and a ratio of 0.001 adds
					// 30/60/0.001 = 500. A ratio of 0 or less adds nothing.
					float wait = (ModeTypeCS2)escapeText.Mode == ModeTypeCS2.Wait ? param : (0 < OffsetTimeRatio ? param / 60f / OffsetTimeRatio : 0);
					CurrentTime += wait;
					// The line's base time moves as well, so later characters on it start later.
					if (textLine != null) textLine.BaseTime += wait;
					break;
				default:
					base.SetEscapeCharacter(escapeText, textLine);
					break;
			}
		}

		/// <summary>
		/// Changes both the current and the default colour, and recolours characters already laid
		/// out.
		/// </summary>
		public void ChangeColor(UnityEngine.Color32 color)
		{
			Color = color;
			DefaultColor = color;

			foreach (var line in TextLines)
			{
				foreach (var layoutChar in line.LineText)
				{
					((NovelLayoutChar)layoutChar).Color = Color;
				}
			}
		}

		/// <summary>
		/// Recolours existing characters. SetOutlineColor affects only characters created after it.
		/// </summary>
		public void ChangeOutlineColor(UnityEngine.Color32 color)
		{
			OutlineColor = color;

			foreach (var line in TextLines)
			{
				foreach (var layoutChar in line.LineText)
				{
					((NovelLayoutChar)layoutChar).SetOutlineColor(OutlineColor);
				}
			}
		}

		public void SetOutlineColor(UnityEngine.Color32 color)
		{
			OutlineColor = color;
		}

		public void AddControllIndent(char ch)
		{
			// The list holds no duplicates. The delete methods remove the single entry if it is
			// there.
			if (!ControlIndentList.Contains(ch))
				ControlIndentList.Add(ch);
		}

		public void DeleteControllIndent(char ch)
		{
			var index = ControlIndentList.IndexOf(ch);
			if (index >= 0)
			{
				ControlIndentList.RemoveAt(index);
			}
		}

		public void AddIndentTarget(char ch)
		{
			if (!IndentTargetList.Contains(ch))
				IndentTargetList.Add(ch);
		}

		public void DeleteIndentTarget(char ch)
		{
			var index = IndentTargetList.IndexOf(ch);
			if (index >= 0)
			{
				IndentTargetList.RemoveAt(index);
			}
		}
	}
}
