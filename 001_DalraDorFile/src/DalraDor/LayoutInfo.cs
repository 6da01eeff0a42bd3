using System.Collections.Generic;

namespace DalraDor
{
	/// <summary>
	/// Layout part of an ATX image: canvas size, the blocks placed on it and the attribute areas.
	/// All positions are canvas pixels from the top-left, y downward.
	/// </summary>
	public class LayoutInfo
	{
		public CanvasInfo Canvas = new CanvasInfo();

		/// <summary>
		/// In file order.
		/// </summary>
		public List<BlockInfo> Block = new List<BlockInfo>();

		public List<AttributeInfo> Attribute = new List<AttributeInfo>();

		public class CanvasInfo
		{
			public int Width;
			public int Height;
		}

		/// <summary>
		/// One rectangle of a picture. Blocks with the same name make up one picture (a dif); id
		/// tells the blocks of a name apart (patterns, parts).
		/// </summary>
		public class BlockInfo
		{
			/// <summary>
			/// Lower case, without folder and extension (see ToBlockName).
			/// </summary>
			public string name;
			public int id;
			public int priority;
			public int offsetX;
			public int offsetY;
			public int width;
			public int height;
			public int anchorX;
			public int anchorY;
			public int textureNo;
			public string blendMode;
			/// <summary>
			/// UV of the top-left corner (u0, v0) and of the bottom-right corner (u1, v1).
			/// </summary>
			public float u0;
			public float v0;
			public float u1;
			public float v1;
		}

		public class AttributeInfo
		{
			public int id;
			public int x;
			public int y;
			public int width;
			public int height;
			public int color;
		}

		/// <summary>
		/// The form block names are kept and compared in: "img/Ev01,A,2.png" gives "ev01,a,2".
		/// </summary>
		internal static string ToBlockName(string name)
		{
			return System.IO.Path.GetFileNameWithoutExtension(name ?? "").ToLower();
		}
	}
}
