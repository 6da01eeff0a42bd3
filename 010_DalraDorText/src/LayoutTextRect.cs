/*
 * Lays out script text as positioned character lines inside a rectangle, either horizontally or
 * vertically. Add passes each string to the TextSeparator. AddSeparatedTexts then walks the
 * resulting tokens: escapes change font size or alignment or force a break, rubi tokens build a
 * linked rubi line, and other tokens become LayoutTextChars on a pending line. AddLayoutTextLine
 * splits that pending line at the available width, normalizes positions and appends the pieces to
 * TextLines. The column, row, indent and time fields form one shared cursor, which LineFeed
 * advances and ResetPosition and Clear rewind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using DalraDor;

namespace DalraDor.Text
{
	
	public class LayoutTextRect
	{
		public Rect Rect
		{
			get { return textAreaRect; }
			// Setting Rect rewinds the whole cursor through ResetPosition but leaves TextLines
			// alone, so existing lines keep their old coordinates and only later text starts at
			// the new origin.
			set { Log($"Rect = {value}"); textAreaRect = value; ResetPosition(); }
		}
		public Vector2 Point
		{
			get { return textAreaRect.position; }
			set { textAreaRect.position = value; ResetPosition(); }
		}
		public Vector2 Size
		{
			get { return textAreaRect.size; }
			// Unlike Rect and Point, changing Size does not reset the cursor. The new width only
			// affects splits made by later AddLayoutTextLine calls.
			set { textAreaRect.size = value; }
		}
		public float Width
		{
			get { return textAreaRect.width; }
		}
		public float Height
		{
			get { return textAreaRect.height; }
		}
		public bool IsVertical { get; protected set; } = false;
		public bool IsEnableRubi { get; set; } = true;
		/// <summary>
		/// SetDefaultFontSize multiplies this by TextFontSize to get KinsokuMargin. For example, 2
		/// columns × 24 gives a 48 margin that is kept free at the line end.
		/// </summary>
		public int KinsokuColumn { get; protected set; } = 2;
		public float KinsokuMargin { get; protected set; }
		public float TextFontSize { get; protected set; }
		public float RubiMargin { get; protected set; } = 2;
		public float RubiFontSize { get; protected set; }
		public float RubiOffset { get; protected set; }
		public float LineFeedSpace { get; protected set; } = 14;
		public int AdjustLetterSpacing { get; protected set; } = 0;
		public bool IsEnableIndent { get; set; } = true;
		public float IndentOffset { get; protected set; }
		private float CurrentIndentOffset;
		public bool IsFirstCharIndent { get; protected set; }
		private float FirstCharWidth;
		public float CurrentColmnPosition { get; protected set; }
		public float CurrentRowPosition { get; protected set; }
		protected LayoutAttribute Attribute = new LayoutAttribute();
		public List<LayoutTextLine> TextLines { get; protected set; }
		public TextSeparator TextSeparator { get { return textSeparator; } }
		public LayoutFontSize LayoutFontSize { get { return layoutFontSize; } }
		protected Rect textAreaRect;
		protected float MaxLineFontSize;
		protected float OneTimeFeedSize;
		/// <summary>
		/// BaseTime is where the next Add starts its timing. CurrentTime grows by each stored
		/// line's CurrentPosition and becomes the next BaseTime.
		/// </summary>
		protected float BaseTime = 0;
		protected float CurrentTime = 0;
		/// <summary>
		/// These hold the char index on the pending line where centred or right-aligned text
		/// begins, with -1 meaning none. SetAlignIndex receives them by ref and may change them.
		/// </summary>
		protected int indexStartCenter;
		protected int indexStartRight;
		protected bool IsTextLineExist = false;
		protected TextSeparator textSeparator;
		protected LayoutFontSize layoutFontSize;
		/// <summary>
		/// LineFeed sets this flag, and NormalizeIndent consumes it once, so the indent correction
		/// runs only for the first token after a break.
		/// </summary>
		protected bool insertLineFeed;
		protected int CurrentTextLine;
		
		public LayoutTextLine Current
		{
			get
			{
				// CurrentTextLine starts at -1 after ResetPosition, so Current is null until the
				// first MoveNext.
				if( CurrentTextLine < 0 || !(CurrentTextLine < TextLines.Count) )
				{
					return null;
				}
				return TextLines[ CurrentTextLine ];
			}
		}
		
		public bool MoveNext()
		{
			if( ++CurrentTextLine < TextLines.Count )
			{
				return true;
			}
			// Moving past the end parks the cursor on the last line, so Current keeps returning
			// it. With no lines the cursor becomes -1 and Current is null.
			CurrentTextLine = TextLines.Count - 1;
			return false;
		}
		
		public ICollection<string> LogTexts
		{
			get { return this.logTexts; }
		}
		
		private List<string> logTexts = new List<string>();
		private void Log(string str)
		{
			// Entries only accumulate. Clear and ResetPosition do not empty this list.
			logTexts.Add(str);
		}
		
		private void _LogOutput(string path)
		{
			// File.CreateText replaces any existing file at path, so each LogOutput writes the
			// full log afresh.
			using (StreamWriter writer = System.IO.File.CreateText(path))
			{
				foreach (string str in logTexts)
				{
					writer.WriteLine(str);
				}
			}
		}
		
		public void LogOutput(string path)
		{
			_LogOutput(path);
		}
		
		public LayoutTextRect()
		{
			textSeparator = this.GetDefaultTextSeparator();
			layoutFontSize = this.GetDefaultLayoutFontSize();
			TextLines = new List<LayoutTextLine>();
			
			// This runs after the separator and font size object are assigned, because
			// SetDefaultFontSize reads layoutFontSize.
			Initialize();
		}
		
		public virtual void Clear()
		{
			Log("Clear()");
			foreach (LayoutTextLine textLine in TextLines)
			{
				textLine.Dispose();
			}
			
			this.TextLines.Clear();
			
			this.ResetPosition();
			// Clear also restores TextFontSize and recomputes KinsokuMargin as TextFontSize ×
			// KinsokuColumn. That discards font size escapes and any value given to
			// SetKinsokuMargin.
			this.SetDefaultFontSize();
		}
		
		protected virtual LayoutTextLine CreateTextLine()
		{
			LayoutTextLine textLine = new LayoutTextLine((LayoutAttribute)null);
			
			this.InitializeTextLine(textLine);
			
			return textLine;
		}
		
		protected virtual void InitializeTextLine(LayoutTextLine textLine)
		{
			textLine.SetVerticalFlag(this.IsVertical);
			// A new line takes the running CurrentTime, so its chars' OffsetTime continues after
			// lines stored earlier in the same text.
			textLine.BaseTime = this.CurrentTime;
		}
		
		protected virtual LayoutTextChar CreateTextChar(string text, float fontSize)
		{
			LayoutTextChar textChar = new LayoutTextChar(text, fontSize);
			
			this.InitializeTextChar(textChar);
			
			return textChar;
		}
		
		protected virtual LayoutTextChar CreateRubiChar(string text, float fontSize)
		{
			LayoutTextChar textChar = new LayoutTextChar(text, fontSize);
			
			this.InitializeTextChar(textChar);
			
			return textChar;
		}
		
		protected virtual void InitializeTextChar(LayoutTextChar textChar)
		{
		}
		
		protected virtual void ControlIndent(string text)
		{
			// 派生クラスで実装する
		}
		
		protected virtual bool CheckIndentTarget(string text)
		{
			return true;
		}
		
		public virtual void Add(string text)
		{
			int length = text.Length;
			// Unless the text already ends in a two-char escape, "\n" is appended so each Add ends
			// with a line break. For example, "abc" becomes "abc\n", while "ab\n" is left as is.
			// Strings shorter than 2 chars get no break.
			if( 2 <= length )
			{
				if( text[ length - 2 ] != '\\' )
				{
					text += "\\n";
				}
			}
			Log("Add(string " + text + ")");
			ControlIndentIfEnable(text);
			AddText(text);
			// The next Add starts timing where this text ended.
			BaseTime = CurrentTime;
		}
		
		protected virtual bool SeparateError(TextSeparator textSeparator)
		{
			return true;
		}
		
		protected virtual bool IsTextEndFeed(LinkedList<SeparateBase>	separatedTexts)
		{
			return true;
		}
		
		protected virtual void AfterNormalizePosition(LayoutTextLine textLine, bool IsRubi = false)
		{
		}
		
		protected virtual void SetDefaultFontSize()
		{
			this.TextFontSize = this.layoutFontSize.GetFontSize();
			this.RubiFontSize = this.layoutFontSize.GetRubiFontSize();
			this.SetRubiOffset();
			
			// For example, font size 24 with KinsokuColumn 2 gives a margin of 48.
			this.KinsokuMargin = this.TextFontSize * this.KinsokuColumn;
		}
		
		protected virtual bool CheckEscapeLineFeed(SeparateEscape escapeText, LayoutTextLine textLine)
		{
			SeparateEscape.ModeType esc = escapeText.Mode;
			switch (esc)
			{
				case SeparateEscape.ModeType.LineFeed:
					// Only the line feed escape breaks unconditionally. Align escapes break only
					// when LayoutAttribute reports that the alignment change requires one.
					return true;
					
				case SeparateEscape.ModeType.AlignLeft:
				case SeparateEscape.ModeType.AlignCenter:
				case SeparateEscape.ModeType.AlignRight:
					if (null != textLine)
					{
						// Subtracting AlignLeft maps AlignLeft, AlignCenter and AlignRight to 0, 1
						// and 2. This relies on the three members staying adjacent and in that
						// order in ModeType.
						if (Attribute.CheckAlignmentBreak((LayoutAttribute.Alignment)(esc - SeparateEscape.ModeType.AlignLeft)))
						{
							// The new alignment is applied before the caller flushes the line, so
							// SetAlignIndex sees the updated start index.
							SetEscapeCharacter(escapeText, textLine);
							return true;
						}
					}
					break;
			}
			return false;
		}
		
		protected virtual void SetEscapeCharacter(SeparateEscape escapeText, LayoutTextLine textLine)
		{
			SeparateEscape.ModeType esc = escapeText.Mode;
			switch (esc)
			{
				case SeparateEscape.ModeType.FontSize_N:
				case SeparateEscape.ModeType.FontSize_S:
				case SeparateEscape.ModeType.FontSize_SS:
				case SeparateEscape.ModeType.FontSize_L:
				case SeparateEscape.ModeType.FontSize_LL:
					this.TextFontSize = this.layoutFontSize.GetFontSize(escapeText.EscapeText);
					break;

				case SeparateEscape.ModeType.AlignLeft:
					this.Attribute.SetAlignment(LayoutAttribute.Alignment.Left);
					break;

				case SeparateEscape.ModeType.AlignCenter:
					if (Attribute.SetAlignment(LayoutAttribute.Alignment.Center))
					{
						// Centring starts at the next char added to the pending line, or at index
						// 0 when no line exists yet.
						indexStartCenter = textLine?.Count ?? 0;
					}
					break;

				case SeparateEscape.ModeType.AlignRight:
					if (Attribute.SetAlignment(LayoutAttribute.Alignment.Right))
					{
						indexStartRight = textLine?.Count ?? 0;
					}
					break;
			}
		}
		
		protected virtual TextSeparator GetDefaultTextSeparator()
		{
			return new TextSeparator();
		}
		
		protected virtual LayoutFontSize GetDefaultLayoutFontSize()
		{
			return new LayoutFontSize();
		}
		
		public virtual void Dispose()
		{
			Clear();
		}
		
		private void AddLayoutText(LayoutTextLine textLine, TextEnumerator textEnum, bool isIncrementIndex = false, float fontSize = 0, float start = 0, float space = 0)
		{
			// A zero or negative size falls back to the current TextFontSize.
			if (fontSize < float.Epsilon)
			{
				fontSize = this.TextFontSize;
			}
			int indexIncrement = isIncrementIndex ? 1 :0;
			int index = 0;
			
			textEnum.Reset();
			textEnum.MoveNext();
			
			bool isRubi = textLine.IsRubi;
			// The line gets start before the first char and space after each char. The closing
			// start - space turns the last gap into start. Example: start 2, space 4, three chars
			// gives 2+4+4+2 = 12 of padding.
			textLine.AddPosition(start);
			foreach(string str in textEnum)
			{
				LayoutTextChar textChar = isRubi ? this.CreateRubiChar(str, fontSize) : this.CreateTextChar(str, fontSize);
				
				// Time equals base time plus advance along the line. Rubi lines add their shift so
				// they share the timing of the base text below them.
				textChar.OffsetTime = textLine.BaseTime + textLine.CurrentPosition + textLine.TimeShiftPosition;
				
				// FirstCharWidth is -1 after ResetPosition, so only the first char laid out since
				// then sets it. GetIndentOffset adds it when IsFirstCharIndent is true.
				if (FirstCharWidth < 0)
				{
					FirstCharWidth = textChar.FontWidth;
				}
				if( SeparateKinsokuText.IsKinsokuChar(str) )
				{
					textChar.IsKinsokuChar = true;
				}
				
				textLine.Add(textChar, index);
				index += indexIncrement;
				textLine.AddPosition(space);
				
				this.MaxLineFontSize = Math.Max(this.MaxLineFontSize, fontSize);
			}
			textLine.AddPosition(start - space);
		}
		
		private void AddLayoutRubiText(LayoutTextLine textLine, SeparateRubi separateRubi)
		{
			TextEnumerator rubiText = separateRubi.RubiText;
			TextEnumerator text = separateRubi.Text;
			float rubiTextLength = this.RubiFontSize * rubiText.Count;
			float textLength = this.TextFontSize * text.Count;
			
			float rubiStart = 0;
			float textStart = 0;
			float rubiSpaceLength = 0;
			float textSpaceLength = 0;
			
			// In Dot mode or with one rubi per char, the rubi is repeated and centred over each
			// base char. Example: T=24, R=12 gives start 6 and space 12, a pitch of 24.
			if( separateRubi.Mode == SeparateRubi.ModeType.Dot || rubiText.Count == text.Count )
			{
				rubiStart = (this.TextFontSize - this.RubiFontSize) / 2;
				rubiSpaceLength = (this.TextFontSize - this.RubiFontSize);
				rubiText.RepeatToCount(text.Count);
			}
			else
			{
				if ( rubiTextLength > textLength )
				{
					// When the rubi is longer than the base, it overhangs equally on both sides.
					// Example: five rubi of 12 (60) over two chars of 24 (48) start at -6.
					rubiStart = -(rubiTextLength - textLength) / 2;
				}
				else if( rubiText.Count <= 1 )
				{
					rubiStart = (textLength - rubiTextLength) / 2;
				}
				else
				{
					// Spare length is shared evenly, half a share before the first rubi char.
					// Example: 72 of text and two rubi of 12 give space 24 and start 12. That
					// totals 12+12+24+12+(12-24) = 48, plus 24 from the two rubi chars, which is
					// 72.
					rubiSpaceLength = (textLength - rubiTextLength) / rubiText.Count;
					rubiStart = rubiSpaceLength / 2;
				}
			}
			
			// The index is taken before the base text is added, so it points at the first base
			// char of this rubi group. That char receives the link.
			int lastTextIndex = textLine.Count;
			LayoutTextLine l_rubitextLine = this.CreateTextLine();
			l_rubitextLine.SetType(LayoutTextLine.TextType.Rubi);
			{
				l_rubitextLine.AddPosition(-textStart);
				// The shift is read before the base text advances the line, so the rubi starts
				// timing at the base group's start.
				l_rubitextLine.SetTimeShiftPosition(textLine.CurrentPosition);
				this.AddLayoutText(l_rubitextLine, rubiText, true, this.RubiFontSize, rubiStart, rubiSpaceLength);
				this.AddLayoutText(textLine, text, true, this.TextFontSize, textStart, textSpaceLength);
			}
			textLine[lastTextIndex].SetLinkText(l_rubitextLine);
		}
		
		private void AddLayoutTextLine(LayoutTextLine textLine)
		{
			if (null == textLine)
			{
				return;
			}
			
			// The usable length runs along y when vertical and along x otherwise, minus the
			// kinsoku margin.
			float adjustWidth = (IsVertical ? this.Height : this.Width) - this.KinsokuMargin;
			// The rubi row is offset opposite to the direction LineFeed moves. It is above the
			// line in horizontal text, where rows grow downward, and to its right in vertical
			// text, where rows shrink.
			float adjustRubiOffset = IsVertical ? RubiOffset : -RubiOffset;
			float currentPosition = this.CurrentColmnPosition;

			while( null != textLine )
			{
				// Split keeps what fits in the remaining length and returns the rest as a new
				// line, or null when everything fits.
				LayoutTextLine nextLine = textLine.Split(adjustWidth - currentPosition, KinsokuMargin);
				textLine.SetAlignIndex(ref indexStartCenter, ref indexStartRight, adjustWidth - this.KinsokuMargin); // indexStartはref渡し
				
				float lineFontSize = MaxLineFontSize != 0 ? MaxLineFontSize : TextFontSize;
				textLine.NormalizePosition(this.CurrentColmnPosition, this.CurrentRowPosition, lineFontSize);
				this.AfterNormalizePosition(textLine);
				
				TextLines.Add(textLine);
				CurrentTime += textLine.CurrentPosition;
				
				currentPosition = textLine.CurrentPosition;

				IsTextLineExist = true;
				
				// rubi置く
				foreach( LayoutTextLine rubiTextLine in textLine.GetRubiLines() )
				{
					// textのリンク先を見る
					int index = rubiTextLine.LinkIndex;
					LayoutTextChar textChar = textLine[ index ];
					// The rubi line starts half a char width before the linked char's PositionX.
					float position = textChar.PositionX - textChar.FontWidth / 2;
					
					rubiTextLine.NormalizePosition(position, CurrentRowPosition + adjustRubiOffset, RubiFontSize);
					this.AfterNormalizePosition(rubiTextLine, true);
					TextLines.Add(rubiTextLine);
				}
				
				if( null == nextLine )
				{
					// With no overflow the column advances by the line's length, so the next Add
					// continues on the same row.
					CurrentColmnPosition += textLine.CurrentPosition;
				}
				
				textLine = nextLine;
				if (null == textLine)
				{
					return;
				}
				
				// Each overflow piece starts a new row, and NormalizeIndent may pull its first
				// token back out of the indent.
				this.LineFeed();
				NormalizeIndent(textLine.First);
				currentPosition = CurrentColmnPosition;
				CurrentIndentOffset = 0;
			}
		}
		
		public int GetTextRows(bool isWithoutRubi = false) 
		{
			return isWithoutRubi
						? TextLines.Where(line => !line.IsRubi).Count()
						: TextLines.Count;
		}

		public int NormalizeTextRow(int row, bool isWithoutRubi = false) 
		{
			if (row < 0) 
			{
				// A negative row counts back from the last non-rubi line. Example: lines [T0, R,
				// T1] with row -1 becomes 1, which skips the rubi line and returns index 2.
				int textRow = GetTextRows(true);
				row += textRow;
			}
			for (int index = 0; index < TextLines.Count; index++)
			{
				if (TextLines[index].IsRubi)
				{
				}
				else if ((row -= 1) < 0)
				{
					return index;
				}
			}
			return -1;
		}

		public int GetTextColmns(int row, bool isWithoutRubi = false) 
		{
			List<LayoutTextChar> line = GetTextLine(row, isWithoutRubi);
			return line?.Count ?? 0;
		}

		public List<LayoutTextChar> GetTextLine(int row, bool isWithoutRubi = false) 
		{
			row = NormalizeTextRow(row, isWithoutRubi);
			if (row < 0)
			{
				return null;
			}
			// A copy is returned, so callers can change the list without altering the laid-out
			// line.
			return new List<LayoutTextChar>(TextLines[row].LineText);
		}

		public LayoutTextChar GetTextChar(int row, int colmn, bool isWithoutRubi = false) 
		{
			List<LayoutTextChar> line = GetTextLine(row, isWithoutRubi);
			if (null != line)
			{
				if (colmn < 0)
				{
					// A negative column counts from the line end, so -1 is the last char.
					// Out-of-range values give null.
					colmn += line.Count;
				}
				if (0 <= colmn && colmn < line.Count)
				{
					return line[colmn];
				}
			}
			return null;
		}

		public LayoutTextChar GetLastChar()
		{
			// Returns the last char of the last non-rubi line, or null when there is none.
			return GetTextChar(-1, -1, true);
		}

		private void Initialize()
		{
			this.SetDefaultFontSize();
			this.KinsokuMargin = this.TextFontSize * 2;
			
			this.ResetPosition();
		}
		
		public void SetTextSeparator(TextSeparator separator)
		{
			textSeparator = separator;
		}
		
		public void SetFontSize(LayoutFontSize _layoutFontSize)
		{
			Log($"SetFontSize(LayoutFontSize {_layoutFontSize})");
			layoutFontSize = _layoutFontSize;
			this.Clear();
		}
		
		public void SetKinsokuMargin(float marginSize)
		{
			Log($"SetKinsokuMargin(float {marginSize})");
			this.KinsokuMargin = marginSize;
		}
		
		public void SetRubiMargin(float margin)
		{
			RubiMargin = margin;
			SetRubiOffset();
		}

		protected void ResetPosition()
		{
			// Horizontal text starts at the top-left, with rows growing down. Vertical text uses y
			// for the column and starts its row at xMax, so lines move leftward.
			if (false == this.IsVertical)
			{
				this.CurrentColmnPosition = textAreaRect.xMin;
				this.CurrentRowPosition = textAreaRect.yMin;
			}
			else
			{
				this.CurrentColmnPosition = textAreaRect.yMin;
				this.CurrentRowPosition = textAreaRect.xMax;
			}
			// Alignment is reset to Left before ResetLine, so both align indexes end at -1.
			Attribute.SetAlignment(LayoutAttribute.Alignment.Left);
			
			ResetLine();
			
			this.CurrentTextLine = -1;
			this.BaseTime = 0;
			this.IndentOffset = 0;
			this.CurrentIndentOffset = 0;
			this.IsFirstCharIndent = false;
			this.FirstCharWidth = -1;
			this.insertLineFeed = false;
		}
		
		protected void ResetLine()
		{
			this.MaxLineFontSize = 0;
			this.OneTimeFeedSize = 0;
			this.IsTextLineExist = false;

			indexStartCenter = -1;
			indexStartRight = -1;
			// An alignment that is still active carries into the new line from its first char.
			switch (Attribute.TextAlignment)
			{
				case LayoutAttribute.Alignment.Center:
					indexStartCenter = 0;
					break;
				case LayoutAttribute.Alignment.Right:
					indexStartRight = 0;
					break;
			}
		}

		private float GetIndentOffset()
		{
			float indentOffset = IndentOffset;
			if( IsFirstCharIndent )
			{
				indentOffset += FirstCharWidth;
			}
			return indentOffset;
		}

		public void LineFeed()
		{
			float lineFontSize = MaxLineFontSize != 0 ? MaxLineFontSize : TextFontSize;
			float indentOffset = GetIndentOffset();
			
			// The feed is the tallest font on the line, or TextFontSize if nothing was added, plus
			// LineFeedSpace and OneTimeFeedSize. Example: 24 + 14 + 0 = 38.
			float lineFeedSize = lineFontSize + this.LineFeedSpace + OneTimeFeedSize;
			if (false == this.IsVertical)
			{
				this.CurrentColmnPosition = textAreaRect.xMin + indentOffset;
				this.CurrentRowPosition += lineFeedSize;
			}
			else
			{
				this.CurrentColmnPosition = textAreaRect.yMin + indentOffset;
				this.CurrentRowPosition -= lineFeedSize;
			}
			
			// The indent applied here is remembered so NormalizeIndent can undo it for tokens that
			// should not be indented.
			this.CurrentIndentOffset = indentOffset;
			this.ResetLine();
			
			// 指定するtimelineが無いので今回追加して来たtimeline上の時間を指定する
			int lastTextIndex = TextLines.Count - 1;
			if( 0 <= lastTextIndex )
			{
				float lastTime = this.TextLines[ lastTextIndex ].CurrentPosition;
				// BaseTime only moves forward, to at least the length of the most recently stored
				// line.
				BaseTime = Math.Max(BaseTime, lastTime);
			}
			
			insertLineFeed = true;
		}

		private void ControlIndentIfEnable(string text)
		{
			if (IsEnableIndent)
			{
				ControlIndent(text);
			}
			else
			{
				IndentOffset = 0;
			}
		}

		public void Add(string[] texts)
		{
			// Unlike Add(string), no line break is appended here. Each text starts at the shared
			// BaseTime, and the furthest CurrentTime any of them reached becomes the new BaseTime.
			float maxCurrentTime = BaseTime;
			{
				foreach(string src in texts)
				{
					ControlIndentIfEnable(src);
					AddText(src);
					maxCurrentTime = Math.Max(maxCurrentTime, CurrentTime); // 持ち越した位置を見るため
				}
			}
			BaseTime = maxCurrentTime;
		}
		
		private void AddText(string text)
		{
			// Timing restarts at BaseTime for every text.
			this.CurrentTime = this.BaseTime;
			
			if( false == this.textSeparator.Separate(text) )
			{
				// A failed separation stops processing only when SeparateError returns false. The
				// default returns true and lays out whatever was separated.
				if (false == SeparateError(textSeparator))
				{
					return;
				}
			}
			this.textSeparator.Convert();
			var separatedTexts = this.textSeparator.SeparatedTexts;
			
			TextSeparated(separatedTexts);
			
			this.AddSeparatedTexts(separatedTexts);
		}

		private void NormalizeIndent(string text)
		{
			if (this.insertLineFeed)
			{
				// CheckIndentTarget returns true by default, so the indent is kept. When it
				// returns false, the column moves back by the indent LineFeed just applied.
				if (false == CheckIndentTarget(text))
				{
					this.CurrentColmnPosition -= this.CurrentIndentOffset;
				}
				this.insertLineFeed = false;
			}
		}
		
		protected virtual void TextSeparated(LinkedList<SeparateBase> separatedTexts)
		{
		}
		
		protected virtual void TextAddDebug(LayoutTextLine textLine, SeparateBase separatedText)
		{
		}

		

		private void AddSeparatedTexts(LinkedList<SeparateBase> separatedTexts)
		{
			LayoutTextLine textLine = null;
			
			foreach (var separatedText in this.textSeparator.SeparatedTexts)
			{
				var type = separatedText.Type;
				if (type == SeparateType.Escape)
				{
					var escText = (SeparateEscape)separatedText;
					// On a break, the pending line is stored and dropped. A null line makes
					// AddLayoutTextLine return early, so consecutive breaks still advance rows and
					// leave blank rows.
					if (this.CheckEscapeLineFeed(escText, textLine))
					{
						AddLayoutTextLine(textLine);
						textLine = null;
						IsTextLineExist = true;
						LineFeed();
					}
					else
					{
						this.SetEscapeCharacter(escText, textLine);
					}
					continue;
				}
				
				// Indent correction is checked before the line is created, using the token text's
				// Next string.
				this.NormalizeIndent(separatedText.Text.Next);
				
				if (textLine == null)
				{
					textLine = CreateTextLine();
				}
				
				SeparateBase parsedText = separatedText;
				if (type == SeparateType.Rubi)
				{
					var refRubiText = (SeparateRubi)separatedText;
					if (this.IsEnableRubi)
					{
						this.AddLayoutRubiText(textLine, refRubiText);
						continue;
					}
					// With rubi disabled, the rubi token is laid out as plain text in its place.
					parsedText = new SeparateText(refRubiText);
					type = SeparateType.Text;
				}
				
				bool isIncrementIndex = type != SeparateType.Text;  // RomanJaの時の例外対応
				this.AddLayoutText(textLine, parsedText.Text, isIncrementIndex, this.TextFontSize, 0f, this.AdjustLetterSpacing);
			}
			
			// The trailing pending line is flushed. The final LineFeed is skipped only if
			// IsTextEndFeed, which returns true by default, says so.
			this.AddLayoutTextLine(textLine);
			if (this.IsTextEndFeed(separatedTexts))
			{
				this.LineFeed();
			}
		}

		public void SetLineFeedSpaceSize(int size)
		{
			LineFeedSpace = size;
		}
		
		public void SetAdjustLetterSpacing(int size)
		{
			AdjustLetterSpacing = size;
		}
		
		protected void SetRubiOffset()
		{
			// Example: rubi font 12 with RubiMargin 2 places the rubi row 14 from its base row.
			RubiOffset = RubiFontSize + RubiMargin;
		}
		
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			foreach (var task in TextLines)
			{
				builder.Append(task.ToString());
				builder.Append("\n");
			}
			
			return builder.ToString();
		}
	}
}
