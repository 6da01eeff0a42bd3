/*
 * Replaces the open-ended lookups with five fixed size steps. Escape names such as "fs" or "fll"
 * map to a SeparateEscape mode, and each mode maps to a size. Anything not in the tables falls
 * back to the 26 default.
 */
using System.Collections.Generic;

namespace DalraDor.Text
{
  public class LayoutFontSizeDalraDor : LayoutFontSize
  {
    private Dictionary<SeparateEscape.ModeType, float> SizeTable = new Dictionary<SeparateEscape.ModeType, float>() {
            { SeparateEscape.ModeType.FontSize_SS, 18 },
            { SeparateEscape.ModeType.FontSize_S, 22 },
            { SeparateEscape.ModeType.FontSize_N, 26 },
            { SeparateEscape.ModeType.FontSize_L, 34 },
            { SeparateEscape.ModeType.FontSize_LL, 40 },
        };

    private Dictionary<string, SeparateEscape.ModeType> EscapeTable = new Dictionary<string, SeparateEscape.ModeType>() {
            { "fss", SeparateEscape.ModeType.FontSize_SS },
            { "fs", SeparateEscape.ModeType.FontSize_S },
            { "fn", SeparateEscape.ModeType.FontSize_N },
            { "f", SeparateEscape.ModeType.FontSize_N },
            { "fl", SeparateEscape.ModeType.FontSize_L },
            { "fll", SeparateEscape.ModeType.FontSize_LL },
        };

    public LayoutFontSizeDalraDor()
    {
      DefaultFontSize = 26f;
      DefaultRubiFontSize = 12f;
    }

    public override float GetFontSize(int value)
    {
      // The integer is read as a ModeType, so (int)FontSize_L gives 34, while a value outside the
      // five sizing modes gives DefaultFontSize.
      var index = (SeparateEscape.ModeType)value;
      if (SizeTable.TryGetValue(index, out var size))
      {
        return size;
      }
      return DefaultFontSize;
    }

    public override float GetFontSize(string value)
    {
      // Unlike the base class, the name is not lowered, so "FL" falls through to the default. Both
      // "f" and "fn" give 26.
      if (EscapeTable.TryGetValue(value, out var type))
      {
        return GetFontSize((int)type);
      }
      return DefaultFontSize;
    }

    public void CustomFontSize(SeparateEscape.ModeType type, float size)
    {
      // Only the five existing modes can be resized, and other modes are ignored rather than
      // added.
      if (SizeTable.ContainsKey(type))
      {
        SizeTable[type] = size;
      }
    }
  }
}
