using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// Vector whose components can each be masked. A set flag (x, y, z, w) means the component was
	/// not given, so Copy leaves that component of the target as it is.
	/// </summary>
	public class VectorMask
	{
		public bool x, y, z, w;
		public Vector4 Value;

		/// <summary>Bits 1, 2, 4 and 8 set the flags of x, y, z and w.</summary>
		public VectorMask(int maskBits)
		{
			x = (maskBits & 1) != 0;
			y = (maskBits & 2) != 0;
			z = (maskBits & 4) != 0;
			w = (maskBits & 8) != 0;
		}

		/// <summary>Gives x and y only; z and w stay masked.</summary>
		public VectorMask(Vector2 value) : this(12)
		{
			Value = new Vector4(value.x, value.y, 0f, 0f);
		}

		public void Copy(ref Vector3 v)
		{
			if (!x) v.x = Value.x;
			if (!y) v.y = Value.y;
			if (!z) v.z = Value.z;
		}

		public void Copy(ref Vector4 v)
		{
			if (!x) v.x = Value.x;
			if (!y) v.y = Value.y;
			if (!z) v.z = Value.z;
			if (!w) v.w = Value.w;
		}
	}
}
