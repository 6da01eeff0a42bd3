using System.Collections.Generic;
using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// Mesh of one picture of an ATX image: the blocks named by the file info (and of its id),
	/// one quad per block. Positions are pixels, x rightward and y upward (the canvas y negated),
	/// from the canvas origin, or in FES position mode from the picture's own top-left.
	/// </summary>
	public class AtxDif
	{
		List<LayoutInfo.BlockInfo> blocks = new List<LayoutInfo.BlockInfo>();
		int originX = 0;
		int originY = 0;

		/// <summary>
		/// The first block's anchor, in the mesh's pixel frame with y downward.
		/// </summary>
		public Vector2 Anchor { get; private set; } = Vector2.zero;

		public void MakeMesh(AtxFileInfo atxInfo)
		{
			blocks.Clear();
			originX = 0;
			originY = 0;
			Anchor = Vector2.zero;

			var layout = atxInfo.atxImage?.layoutInfo;
			if (layout == null)
			{
				return;
			}

			var name = LayoutInfo.ToBlockName(atxInfo.FileName);
			foreach (var block in layout.Block)
			{
				if (block.name == name && (atxInfo.Id < 0 || block.id == atxInfo.Id))
				{
					blocks.Add(block);
				}
			}
			if (blocks.Count == 0)
			{
				return;
			}

			if (!atxInfo.PosMode)
			{
				originX = int.MaxValue;
				originY = int.MaxValue;
				foreach (var block in blocks)
				{
					originX = Mathf.Min(originX, block.offsetX);
					originY = Mathf.Min(originY, block.offsetY);
				}
			}
			Anchor = new Vector2(blocks[0].anchorX - originX, blocks[0].anchorY - originY);
		}

		public void Dispose()
		{
			blocks.Clear();
		}

		/// <summary>
		/// Union of the blocks, y downward. Rect.zero when no block was found.
		/// </summary>
		public Rect GetBoundingBox()
		{
			if (blocks.Count == 0)
			{
				return Rect.zero;
			}
			int xMin = int.MaxValue, yMin = int.MaxValue, xMax = int.MinValue, yMax = int.MinValue;
			foreach (var block in blocks)
			{
				xMin = Mathf.Min(xMin, block.offsetX);
				yMin = Mathf.Min(yMin, block.offsetY);
				xMax = Mathf.Max(xMax, block.offsetX + block.width);
				yMax = Mathf.Max(yMax, block.offsetY + block.height);
			}
			return new Rect(xMin - originX, yMin - originY, xMax - xMin, yMax - yMin);
		}

		public void GetRectangleList(List<RectInt> rectList)
		{
			foreach (var block in blocks)
			{
				rectList.Add(new RectInt(block.offsetX - originX, block.offsetY - originY, block.width, block.height));
			}
		}

		/// <summary>
		/// Each texture and blend mode pair once, in block order.
		/// </summary>
		public void GetTextures(List<AtxMaretialInfo> textureList)
		{
			foreach (var block in blocks)
			{
				if (!textureList.Exists(m => m.IsSame(block)))
				{
					textureList.Add(new AtxMaretialInfo(block.textureNo, block.blendMode));
				}
			}
		}

		/// <summary>
		/// Appends the quads drawn with the material: vertices top-left, bottom-right, top-right,
		/// bottom-left, triangles 0-3-1 and 0-1-2.
		/// </summary>
		public void GetVertex(AtxMaretialInfo material, List<Vector3> posList, List<Vector2> uvList, List<int> indexList)
		{
			foreach (var block in blocks)
			{
				if (!material.IsSame(block))
				{
					continue;
				}
				int top = posList.Count;
				float x0 = block.offsetX - originX;
				float y0 = block.offsetY - originY;
				float x1 = x0 + block.width;
				float y1 = y0 + block.height;

				posList.Add(new Vector3(x0, -y0, 0));
				posList.Add(new Vector3(x1, -y1, 0));
				posList.Add(new Vector3(x1, -y0, 0));
				posList.Add(new Vector3(x0, -y1, 0));

				uvList.Add(new Vector2(block.u0, block.v0));
				uvList.Add(new Vector2(block.u1, block.v1));
				uvList.Add(new Vector2(block.u1, block.v0));
				uvList.Add(new Vector2(block.u0, block.v1));

				indexList.Add(top);
				indexList.Add(top + 3);
				indexList.Add(top + 1);
				indexList.Add(top);
				indexList.Add(top + 1);
				indexList.Add(top + 2);
			}
		}
	}
}
