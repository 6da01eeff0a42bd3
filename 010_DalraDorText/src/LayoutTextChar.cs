/*
 * Carries one laid-out glyph: its text, its size, its position on both axes, and the offset where
 * it starts along the line. It also holds the group, kinsoku and link data that line breaking and
 * ruby lookup read.
 */
namespace DalraDor.Text
{
  public class LayoutTextChar
  {
    public bool IsRubi { get; protected set; }

    public string Text { get; protected set; } = "";

    public float PositionX;

    public float PositionY;

    public float OffsetPosition;

    public float OffsetTime;

    public float FontWidth { get; protected set; }

    public float FontHeight { get; protected set; }

    public float StepPositionX { get; protected set; }

    public float StepPositionY { get; protected set; }

    internal LayoutTextLine LinkTextLine { get; set; } = null;

    internal int GroupIndex;

    internal bool IsKinsokuChar;

    /// <summary>
    /// A line may start at this character only if it is not a kinsoku character and is not a later
    /// member of a group (GroupIndex above zero).
    /// </summary>
    internal bool CanLineFeed
    {
      get
      {
        if (IsKinsokuChar || GroupIndex > 0)
        {
          return false;
        }
        return true;
      }
    }

    public LayoutTextChar(string text)
    {
      Text = text;
    }

    public LayoutTextChar(string text, float size)
    {
      Text = text;
      SetFontSize(size);
    }

    public virtual void Dispose() { }

    public void SetFontSize(float size)
    {
      // Width, height and both step distances all take the same size, so every character is laid
      // out as a square.
      FontWidth = size;
      FontHeight = size;
      StepPositionX = size;
      StepPositionY = size;
    }

    public void SetLinkText(LayoutTextLine textLine)
    {
      LinkTextLine = textLine;
    }

    public void SetRubi(bool flag = true)
    {
      IsRubi = flag;
    }
  }
}
