/*
 * Extension methods for Unity vector types. They convert to and from System.Drawing PointF and
 * SizeF, negate one axis, and pack the components into plain float or int arrays and back. ToArray
 * writes the components in x, y, z, w order, and FromArray reads that same order, so the two
 * round-trip for each type. FromArray uses the receiver only as a fallback, because it returns a
 * new value instead of changing the caller's variable.
 */
namespace DalraDor
{
  using UnityEngine;

  public static class VectorExtention
  {
    #region 转换

    /// <summary>转换到PointF</summary>
    public static System.Drawing.PointF ToPointF(this Vector2 self) { return new System.Drawing.PointF(self.x, self.y); }

    /// <summary>转换到SizeF</summary>
    public static System.Drawing.SizeF ToSizeF(this Vector2 self) { return new System.Drawing.SizeF(self.x, self.y); }

    /// <summary>转换到Vector2</summary>
    public static Vector2 ToVector2(this System.Drawing.PointF self) { return new Vector2(self.X, self.Y); }

    /// <summary>转换到Vector3</summary>
    public static Vector3 ToVector3(this System.Drawing.PointF self, float z = 0) { return new Vector3(self.X, self.Y, z); }

    #endregion

    #region 翻转

    /// <summary>X方向翻转</summary>
    public static Vector2Int FlipX(this Vector2Int self) { return new Vector2Int(-self.x, self.y); }

    /// <summary>Y方向翻转</summary>
    public static Vector2Int FlipY(this Vector2Int self) { return new Vector2Int(self.x, -self.y); }

    /// <summary>X方向翻转</summary>
    public static Vector3Int FlipX(this Vector3Int self) { return new Vector3Int(-self.x, self.y, self.z); }

    /// <summary>Y方向翻转</summary>
    public static Vector3Int FlipY(this Vector3Int self) { return new Vector3Int(self.x, -self.y, self.z); }

    /// <summary>Z方向翻转</summary>
    public static Vector3Int FlipZ(this Vector3Int self) { return new Vector3Int(self.x, self.y, -self.z); }

    /// <summary>X方向翻转</summary>
    public static Vector2 FlipX(this Vector2 self) { return new Vector2(-self.x, self.y); }

    /// <summary>Y方向翻转</summary>
    public static Vector2 FlipY(this Vector2 self) { return new Vector2(self.x, -self.y); }

    /// <summary>X方向翻转</summary>
    public static Vector3 FlipX(this Vector3 self) { return new Vector3(-self.x, self.y, self.z); }

    /// <summary>Y方向翻转</summary>
    public static Vector3 FlipY(this Vector3 self) { return new Vector3(self.x, -self.y, self.z); }

    /// <summary>Z方向翻转</summary>
    public static Vector3 FlipZ(this Vector3 self) { return new Vector3(self.x, self.y, -self.z); }

    #endregion

    #region 转换 Json

    /// <summary>转换成数组</summary>
    public static float[] ToArray(this Vector2 self)
    {
      // Index 0 holds x and index 1 holds y, which is the order the Vector2 FromArray overload
      // reads.
      float[] outvalue = new float[2];

      outvalue[0] = self.x;
      outvalue[1] = self.y;

      return outvalue;
    }

    /// <summary>转换成数组</summary>
    public static float[] ToArray(this Vector3 self)
    {
      float[] outvalue = new float[3];

      outvalue[0] = self.x;
      outvalue[1] = self.y;
      outvalue[2] = self.z;

      return outvalue;
    }

    /// <summary>转换成数组</summary>
    public static float[] ToArray(this Vector4 self)
    {
      // The order x, y, z, w matches the Vector4 FromArray overload.
      float[] outvalue = new float[4];

      outvalue[0] = self.x;
      outvalue[1] = self.y;
      outvalue[2] = self.z;
      outvalue[3] = self.w;

      return outvalue;
    }

    /// <summary>转换成数组</summary>
    public static int[] ToArray(this Vector2Int self)
    {
      int[] outvalue = new int[2];

      outvalue[0] = self.x;
      outvalue[1] = self.y;

      return outvalue;
    }

    /// <summary>转换成数组</summary>
    public static int[] ToArray(this Vector3Int self)
    {
      int[] outvalue = new int[3];

      outvalue[0] = self.x;
      outvalue[1] = self.y;
      outvalue[2] = self.z;

      return outvalue;
    }

    /// <summary>从数组转换成</summary>
    public static Vector2 FromArray(this Vector2 self, float[] array)
    {
      // A null array, or one whose length is not exactly 2, returns self unchanged; otherwise both
      // components are replaced. self is a copy, so callers must use the return value, as in v =
      // v.FromArray(arr), and calling v.FromArray(arr) alone leaves v as it was.
      if (array == null || array.Length != 2)
        return self;

      self.x = array[0];
      self.y = array[1];

      return self;
    }

    /// <summary>从数组转换成</summary>
    public static Vector3 FromArray(this Vector3 self, float[] array)
    {
      // A length-2 array is rejected here, so the output of Vector2.ToArray will not load into a
      // Vector3.
      if (array == null || array.Length != 3)
        return self;

      self.x = array[0];
      self.y = array[1];
      self.z = array[2];

      return self;
    }

    /// <summary>从数组转换成</summary>
    public static Vector4 FromArray(this Vector4 self, float[] array)
    {
      // Example: {1,2,3,4} gives (1,2,3,4), while {1,2,3} returns self untouched.
      if (array == null || array.Length != 4)
        return self;

      self.x = array[0];
      self.y = array[1];
      self.z = array[2];
      self.w = array[3];

      return self;
    }

    /// <summary>从数组转换成</summary>
    public static Vector2Int FromArray(this Vector2Int self, int[] array)
    {
      // The same length rule as the float overloads applies, with exactly 2 ints required.
      if (array == null || array.Length != 2)
        return self;

      self.x = array[0];
      self.y = array[1];

      return self;
    }

    /// <summary>从数组转换成</summary>
    public static Vector3Int FromArray(this Vector3Int self, int[] array)
    {
      // Exactly 3 ints are required, which pairs this overload with Vector3Int.ToArray.
      if (array == null || array.Length != 3)
        return self;

      self.x = array[0];
      self.y = array[1];
      self.z = array[2];

      return self;
    }

    #endregion
  }

}
