/*
 * Gathers AtxDif meshes built from AtxFileInfo entries and answers combined queries over all of
 * them: disposal, the union of their bounding boxes, their rectangles, the first mesh's anchor,
 * and one merged vertex, UV and index buffer. GetVertex wraps each mesh in a TextureSet to learn
 * its textures. It then appends each texture's geometry in turn and records where that texture's
 * indices end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor
{
	public class AtxMeshGroup
	{
		protected List<AtxDif> atxDifList = new List<AtxDif>();

		public void Dispose()
		{
			foreach (var atxDif in atxDifList) {
				atxDif.Dispose();
			}
		}

		public virtual AtxImageBase Add(AtxFileInfo atxInfo)
		{
			var atxDif = new AtxDif();
			atxDif.MakeMesh(atxInfo);
			atxDifList.Add(atxDif);

			return atxInfo.atxImage;
		}

		public Rect GetBoundingBox()
		{
			Rect rect = new Rect();

			foreach (var atxDif in atxDifList) {
				Rect boundingBox = atxDif.GetBoundingBox();

				// Rect.zero marks "nothing collected yet". The first box is taken as is, and later
				// boxes are unioned into it.
				if (rect == Rect.zero) {
					rect = boundingBox;
				} else {
					rect.Union(boundingBox);
				}
			}

			return rect;
		}

		public void GetRectangleList(List<RectInt> rectList)
		{
			foreach (var atxDif in atxDifList) {
				atxDif.GetRectangleList(rectList);
			}
		}

		public Vector2 GetAnchor()
		{
			Vector2 anchor = Vector2.zero;

			if (atxDifList.Count > 0) {
				// Only the first mesh's anchor is used, and the result is zero when the group is
				// empty.
				anchor = atxDifList[0].Anchor;
			}

			return anchor;
		}

		public int GetVertex(out int[] startIndex, out List<Vector3> posList, out List<Vector2> uvList, out List<int> indexList, out TextureSet[] textureSets)
		{
			var textureSetList = new List<TextureSet>();
			int textureCount = 0;
			foreach (var atxDif in atxDifList) {
				var textureSet = new TextureSet(atxDif);
				textureSetList.Add(textureSet);
				textureCount += textureSet.TextureIndexList.Count;
			}

			textureSets = new TextureSet[atxDifList.Count];

			// One slot per texture plus a leading 0, so slots k and k+1 bound texture k's indices.
			// Example: two textures adding 6 and 12 indices give {0, 6, 18}.
			startIndex = new int[textureCount + 1];
			startIndex[0] = 0;

			posList = new List<Vector3>();
			uvList = new List<Vector2>();
			indexList = new List<int>();

			int i = 1;
			int j = 0;
			foreach (var textureSet in textureSetList) {
				foreach (var textureIndex in textureSet.TextureIndexList) {
					textureSet.AtxDif.GetVertex(textureIndex, posList, uvList, indexList);

					// The running index count after this texture is appended marks the end of its
					// range.
					startIndex[i] = indexList.Count;
					i++;
				}

				textureSets[j] = textureSet;
				j++;
			}

			return textureCount;
		}

		public class TextureSet
		{
			public AtxDif AtxDif { get; private set; }
			public List<AtxMaretialInfo> TextureIndexList { get; private set; } = new List<AtxMaretialInfo>();

			public TextureSet(AtxDif atxDif)
			{
				AtxDif = atxDif;
				atxDif.GetTextures(TextureIndexList);
			}
		}
	}
}
