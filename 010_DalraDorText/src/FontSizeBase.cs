/*
 * Gives the pixel box for a string from BaseSize. The base class returns a square, and the fixed
 * variant narrows a lone half-width kana character by HalfWidthRatio.
 */
using System.Drawing;

namespace DalraDor.Text
{
  public class FontSizeBase
  {
    public float BaseSize = 20;

    public virtual Size GetSize(string str)
    {
      return new Size((int)BaseSize, (int)BaseSize);
    }
  }

  public class FontSizeFixed : FontSizeBase
  {
    public float HalfWidthRatio = 1.0f/2.0f;

    public override Size GetSize(string str)
    {
      var ret = new Size();
      // With BaseSize 20 and the default ratio, a half-width kana gives 10×20. Anything else gives
      // 20×20, and the cast drops fractions.
      if (str.Length == 1 && str[0].IsHalfWidthKana())
      {
        ret.Width = (int)(BaseSize * HalfWidthRatio);
      }
      else
      {
        ret.Width = (int)BaseSize;
      }
      ret.Height = (int)BaseSize;
      return ret;
    }
  }
}
