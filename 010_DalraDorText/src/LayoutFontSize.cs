/*
 * Supplies font sizes for layout: fixed defaults for body and ruby text, a pass-through for
 * numeric sizes, and a named-size table that falls back to DefaultFontSize for unknown names.
 */
using System.Collections.Generic;

namespace DalraDor.Text
{
  public class LayoutFontSize
  {
    protected float DefaultFontSize = 26;
    protected float DefaultRubiFontSize = 13;

    protected Dictionary<string, float> FontSizeTable = new Dictionary<string, float>();

    public LayoutFontSize()
    {
    }

    public LayoutFontSize(int fontSize)
    {
      DefaultFontSize = fontSize;
    }

    public LayoutFontSize(int fontSize, int rubiFontSize)
    {
      DefaultFontSize = fontSize;
      DefaultRubiFontSize = rubiFontSize;
    }

    public virtual float GetFontSize()
    {
      return DefaultFontSize;
    }

    public virtual float GetRubiFontSize()
    {
      return DefaultRubiFontSize;
    }

    /// <summary>
    /// The number is used directly as the size; subclasses may read it differently.
    /// </summary>
    public virtual float GetFontSize(int value)
    {
      return value;
    }

    public virtual float GetFontSize(string value)
    {
      // The input is lowered before lookup, so the match ignores case.
      var str = value.ToLower();
      if (FontSizeTable.TryGetValue(str, out var size))
      {
        return size;
      }
      return DefaultFontSize;
    }

    public virtual void SetFontSize(string key, float size)
    {
      // The key is stored as given, not lowered. A key with capitals is never found by
      // GetFontSize(string), because that method lowers its input.
      FontSizeTable[key] = size;
    }

    public virtual void SetFontSize(IReadOnlyDictionary<string, float> table)
    {
      foreach (var kvp in table)
      {
        FontSizeTable[kvp.Key.ToLower()] = kvp.Value;
      }
    }

    public virtual void SetRubySize(int size)
    {
      DefaultRubiFontSize = size;
    }

    public override string ToString()
    {
      return $"{DefaultFontSize}";
    }
  }
}
