/*
 * Holds a line's text alignment. SetAlignment reports whether the value actually changed.
 */
namespace DalraDor.Text
{
  public class LayoutAttribute
  {
    public enum Alignment
    {
      Left,
      Center,
      Right
    }
    public Alignment TextAlignment = Alignment.Left;

    public LayoutAttribute() { }

    public LayoutAttribute(LayoutAttribute original)
    {
      TextAlignment = original.TextAlignment;
    }

    public LayoutAttribute Clone()
    {
      return new LayoutAttribute(this);
    }

    public bool SetAlignment(Alignment alignment)
    {
      if (TextAlignment == alignment)
      {
        return false;
      }
      TextAlignment = alignment;
      return true;
    }

    /// <summary>
    /// Compares by enum order Left, Center, Right, so a Right line checked against Center gives
    /// true, and Left against anything gives false.
    /// </summary>
    public bool CheckAlignmentBreak(Alignment alignment)
    {
      return TextAlignment > alignment;
    }
  }
}
