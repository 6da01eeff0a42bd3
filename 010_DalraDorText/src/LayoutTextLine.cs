/*
 * Builds one line of characters by advancing a pen position, then splits, aligns and places that
 * line. Add records each character's start offset and its centre on the line axis (X when
 * horizontal, Y when vertical), then moves CurrentPosition by the character's step. Split finds
 * where the line overflows and moves the tail into a new line through the splitting constructor,
 * which rebases offsets to zero. SetAlignIndex shifts right- and centre-aligned ranges, and
 * NormalizePosition then places the whole line at a column and row.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalraDor.Text
{
  public class LayoutTextLine
  {
    public enum TextType
    {
      Text,
      Rubi,
      Unknown,
    }

    public bool IsRubi
    {
      get
      {
        return Type == TextType.Rubi;
      }
    }

    public TextType Type { get; protected set; } = TextType.Text;

    public bool IsVertical { get; protected set; } = false;

    public LayoutAttribute Attribute { get; protected set; }

    public List<LayoutTextChar> LineText { get; protected set; }

    public LayoutTextChar this[int index] {
      get
      {
        // Negative indexes count from the end, so -1 is the last character. Any out-of-range index
        // gives null instead of throwing.
        if (index < 0)
        {
          index += LineText.Count;
        }
        if (0 <= index && index < LineText.Count)
        {
          return LineText[index];
        }
        else
        {
          return null;
        }
      }
    }

    public int Count
    {
      get
      {
        return LineText.Count;
      }
    }

    public string First
    {
      get
      {
        if(LineText.Count == 0)
        {
          return null;
        }
        return LineText[0].Text;
      }
    }

    public float CurrentPosition { get; protected set; }

    public float TimeShiftPosition { get; protected set; }

    public float NowMaxFontSize { get; protected set; }

    public float BaseTime = 0;

    public int LinkIndex { get; protected set; }

    /// <summary>
    /// Below zero this gives 0, and at or past Count it gives CurrentPosition, so a range ending at
    /// Count measures up to the line's end.
    /// </summary>
    public float OffsetPosition(int index)
    {
      if (index < 0)
      {
        return 0;
      }
      if (Count <= index)
      {
        return CurrentPosition;
      }
      return LineText[index].OffsetPosition;
    }

    public float OffsetRange(int leftIndex, int rightIndex)
    {
      return OffsetPosition(rightIndex) - OffsetPosition(leftIndex);
    }

    public LayoutTextLine(LayoutAttribute attribute = null)
    {
      LineText = new List<LayoutTextChar>();
      if (attribute == null)
      {
        Attribute = new LayoutAttribute();
      }
      else
      {
        Attribute = attribute.Clone();
      }
    }

    /// <summary>
    /// Moves characters from index onward out of src into this line. A space at index is removed
    /// from src but not copied. Offsets and axis positions are shifted back by the split point: a
    /// split at offset 52 turns a character at 78 into 26, and src.CurrentPosition becomes 52.
    /// </summary>
    public LayoutTextLine(LayoutTextLine src, int index)
    {
      var max = src.LineText.Count;
      if(index < 0 || max <= index)
      {
        return;
      }

      var i = index;
      var c = src.LineText[index];
      if (c.Text == " ")
      {
        i++;
      }

      float offsetPosX = 0;
      float offsetPosY = 0;

      var offset = src.OffsetPosition(i);
      IsVertical = src.IsVertical;
      if (!IsVertical)
      {
        offsetPosX = offset;
      }
      else
      {
        offsetPosY = offset;
      }

      LineText = src.LineText.GetRange(i, max-i);
      src.LineText.RemoveRange(index, max - index);

      CurrentPosition = src.CurrentPosition - offset;
      src.CurrentPosition = offset;
      foreach (var tc in LineText)
      {
        tc.OffsetPosition -= offset;
        tc.PositionX -= offsetPosX;
        tc.PositionY -= offsetPosY;
      }
    }

    public virtual void Clear() {
      foreach (var tc in LineText)
      {
        tc.Dispose();
      }
      LineText.Clear();
    }

    public virtual void Dispose()
    {
      Clear();
    }

    public void SetType(TextType type)
    {
      Type = type;
    }

    public void SetAlignIndex(ref int centerIndex, ref int rightIndex, float size)
    {
      // In this example the line is 120 long and the area is 200. The last 20 are right-aligned
      // and shift by 200-20-100=80. A centre range from 40 to 100 then sits in the remaining 140
      // and shifts by (140-60)/2=40. Both indexes end up reduced by Count.
      size = Math.Max(size, CurrentPosition);

      int currentCharIndex = Count;
      if (rightIndex >= 0)
      {
        var rightStartIndex = rightIndex;
        SetAlignRight(rightStartIndex, currentCharIndex, size);

        size -= OffsetRange(rightStartIndex, currentCharIndex);
        currentCharIndex = rightStartIndex;
      }
      if (centerIndex >= 0)
      {
        var centerStaIndex = centerIndex;
        size -= OffsetPosition(centerStaIndex);

        SetAlignCenter(centerStaIndex, currentCharIndex, size);
      }

      centerIndex -= Count;
      rightIndex -= Count;
    }

    private void SetAlignCenter(int left, int right, float areaSize)
    {
      var length = OffsetRange(left, right);
      var offset = (areaSize - length) / 2;
      
      AddOffsetPositionRange(left, right, offset, 0);
    }

    private void SetAlignRight(int left, int right, float areaSize)
    {
      var length = OffsetRange(left, right);
      var offset = areaSize - length - OffsetPosition(left);

      AddOffsetPositionRange(left, right, offset, 0);
    }

    public void SetVerticalFlag(bool flag)
    {
      IsVertical = flag;
    }

    public void AddPosition(float value)
    {
      CurrentPosition += value;
    }

    public void SetTimeShiftPosition(float value)
    {
      TimeShiftPosition = value - CurrentPosition;
    }

    public List<LayoutTextLine> GetTextLines(TextType type = TextType.Unknown)
    {
      var ret = new List<LayoutTextLine>();
      int i = -1;
      foreach (var textChar in LineText)
      {
        i++;
        if (textChar.LinkTextLine == null)
        {
          continue;
        }
        var linkTextLine = textChar.LinkTextLine;
        if (type != TextType.Unknown)
        {
          if (type != linkTextLine.Type)
          {
            continue;
          }
        }
        ret.Add(linkTextLine);
        linkTextLine.LinkIndex = i;
      }
      return ret;
    }

    public List<LayoutTextLine> GetRubiLines()
    {
      return GetTextLines(TextType.Rubi);
    }

    public void Add(LayoutTextChar text, int groupIndex = 0)
    {
      // The offset is the pen position before the character, and its axis position is the centre
      // of its step. With the pen at 26 and a step of 26, the offset is 26, the position is 39,
      // and the pen moves to 52.
      text.OffsetPosition = CurrentPosition;
      if (IsRubi)
      {
        text.SetRubi(true);
      }
      if (!IsVertical)
      {
        var stepWidth = text.StepPositionX;
        text.PositionX = CurrentPosition + stepWidth / 2;
        text.PositionY = 0;
        CurrentPosition += stepWidth;
      }
      else
      {
        var stepWidth = text.StepPositionY;
        text.PositionX = 0;
        text.PositionY = CurrentPosition + stepWidth / 2;
        CurrentPosition += stepWidth;
      }
      // A zero groupIndex leaves any GroupIndex already set on the character unchanged.
      if (groupIndex > 0)
      {
        text.GroupIndex = groupIndex;
      }
      LineText.Add(text);
    }

    public LayoutTextLine Split(float size, float margin)
    {
      // A non-empty line that fits within size needs no split.
      if (CurrentPosition != 0 && (CurrentPosition <= size))
      {
        return null;
      }

      int divIndex = 0;
      // divIndex becomes the first character that starts past size.
      while (divIndex < LineText.Count && (LineText[divIndex].OffsetPosition <= size))
      {
        divIndex++;
      }

      // If every character starts within size, a split is needed only when the last one ends past
      // size and the line has more than one character.
      if (divIndex >= LineText.Count && (divIndex <= 1 || GetCharEndPosition(LineText[divIndex - 1]) <= size))
      {
        return null;
      }
      // If even the first character starts past size, the whole line moves to the new line.
      if (divIndex == 0)
      {
        return new LayoutTextLine(this, 0);
      }

      var nextIndex = divIndex - 1;
      int ret = nextIndex;
      // If a line cannot start at the candidate, the search looks ahead for the next character
      // that can start a line. That character is used if it starts within size+margin. If no such
      // character exists and the last character ends within size+margin, the line stays whole.
      while(!LineText[nextIndex].CanLineFeed)
      {
        var max = LineText.Count;
        while (++nextIndex < max && !LineText[nextIndex].CanLineFeed)
        { }
        int startChar = nextIndex;
        if (nextIndex < max)
        {
          var c = LineText[nextIndex];
          if (c.OffsetPosition <= (size + margin))
          {
            ret = nextIndex;
            break;
          }
        }
        else
        {
          nextIndex = max-1;
          var c = LineText[nextIndex];
          if (GetCharEndPosition(c) < (size + margin))
          {
            return null;
          }
        }

        // Otherwise the search steps back over grouped characters. If that stops above index 0,
        // the new line starts there.
        nextIndex = ret;
        while (LineText[nextIndex].GroupIndex > 0 && --nextIndex > 0)
        { }
        if (nextIndex > 0)
        {
          ret = nextIndex;
          break;
        }

        // Failing that, the search steps back to the last character that ends within size+margin.
        ret = startChar;
        nextIndex = startChar - 1;
        while(nextIndex > 0)
        {
          var c = LineText[nextIndex];
          if (GetCharEndPosition(c) <= size + margin)
          {
            break;
          }
          nextIndex--;
        }
        if(nextIndex == 0)
        {
          // 改行すると収まらない文字列の場合
          return null;
        }

        ret = nextIndex;
        break;
      }

      var ret2 = new LayoutTextLine(this, ret);
      return ret2;
    }

    private float GetCharEndPosition(LayoutTextChar textChar)
    {
      if (IsVertical)
      {
        return textChar.OffsetPosition + textChar.FontHeight;
      }
      return textChar.OffsetPosition + textChar.FontWidth;
    }

    public void NormalizePosition(float colPos, float rowPos, float maxFontSize)
    {
      // In a horizontal line, characters are bottom-aligned at rowPos+maxFontSize. With a maximum
      // of 34, a 26 character is centred at rowPos+21. In a vertical line, X is the row centre.
      NowMaxFontSize = maxFontSize;
      if (IsVertical)
      {
        NormalizePositionVertical(colPos, rowPos);
      }
      else
      {
        NormalizePositionHorizontal(colPos, rowPos);
      }
    }

    private void NormalizePositionHorizontal(float colPos, float rowPos)
    {
      foreach (var textChar in LineText)
      {
        textChar.PositionX += colPos;
        textChar.PositionY = rowPos + (NowMaxFontSize - textChar.FontHeight/2);
      }
    }

    private void NormalizePositionVertical(float colPos, float rowPos)
    {
      foreach (var textChar in LineText)
      {
        textChar.PositionX = rowPos + NowMaxFontSize / 2;
        textChar.PositionY += colPos;
      }
    }

    public void AddOffsetPosition(float posX, float posY)
    {
      foreach (var textChar in LineText)
      {
        textChar.PositionX += posX;
        textChar.PositionY += posY;
      }
    }

    public void AddOffsetPositionRange(int left, int right, float posX, float posY)
    {
      // Ends are clamped to 0..Count, so a range running past either end is trimmed instead of
      // throwing.
      left = Math.Max(0, left);
      right = Math.Min(Count, right);
      for (int i = left; i < right; i++)
      {
        var textChar = LineText[i];
        textChar.PositionX += posX;
        textChar.PositionY += posY;
      }
    }

    public override string ToString()
    {
      var sb = new StringBuilder();
      foreach (var textChar in LineText)
      {
        sb.Append(textChar.Text);
      }
      return sb.ToString();
    }
  }
}
