/*
 * Extension helpers for UnityEngine.Rect that make negative sizes positive, shift a rectangle
 * inside an area, grow one rectangle to cover another and compute the overlap of two.
 */
namespace DalraDor
{
  using UnityEngine;

  public static class RectExtension
  {
    /// <summary>正常化</summary>
    public static void Normalize(this ref Rect rect)
    {
      if (rect.width < 0)
      {
        // Example: x=10 and width=-4 become x=6 and width=4, which covers the same span from 6 to
        // 10.
        rect.x += rect.width;
        rect.width = -rect.width;
      }
      
      if (rect.height < 0)
      {
        rect.y += rect.height;
        rect.height = -rect.height;
      }
    }

    /// <summary>包含</summary>
    public static Rect Inner(this Rect rect, Rect area)
    {
      float margin;

      if ((margin = rect.xMax - area.xMax) > 0)
        rect.x -= margin;

      if ((margin = rect.yMax - area.yMax) > 0)
        rect.y -= margin;

      // These clamps run after the shift on the far side and never change the size. If rect is
      // wider than area, the left edge wins and the right edge overflows. Example: a width of 20
      // in an area from 0 to 10 ends with x=0 and xMax=20.
      if (rect.x < area.x)
        rect.x = area.x;
      if (rect.y < area.y)
        rect.y = area.y;

      return rect;
    }

    /// <summary>联合</summary>
    public static void Union(this ref Rect dstRect, Rect srcRect)
    {
      // Setting xMin or yMin keeps the opposite edge fixed by changing width or height, so the
      // later xMax and yMax assignments are not disturbed.
      dstRect.xMin = Mathf.Min(dstRect.xMin, srcRect.xMin);
      dstRect.yMin = Mathf.Min(dstRect.yMin, srcRect.yMin);
      dstRect.xMax = Mathf.Max(dstRect.xMax, srcRect.xMax);
      dstRect.yMax = Mathf.Max(dstRect.yMax, srcRect.yMax);
    }

    /// <summary>相交计算</summary>
    public static Rect And(this Rect rectA, Rect rectB)
    {
      float a = System.Math.Max(rectA.xMin, rectB.xMin);
      float b = System.Math.Max(rectA.yMin, rectB.yMin);
      float c = System.Math.Min(rectA.xMax, rectB.xMax);
      float d = System.Math.Min(rectA.yMax, rectB.yMax);
      float w = c - a;
      float h = d - b;
      // Rectangles that are apart or only touch give w or h of zero or less and return an all-zero
      // rect.
      if(w > 0f && h > 0f)
      {
        return new Rect(a, b, w, h);
      }
      else
      {
        return new Rect(0, 0, 0, 0);
      }
    }

  }


}
