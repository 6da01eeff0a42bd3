using System.Collections.Generic;
using UnityEngine;
using DalraDor.File;

namespace DalraDor
{
	/// <summary>
	/// One picture of an ATX image made ready to draw: Load reads the image (when none was given)
	/// and LoadInfo builds the mesh, bounding box, rectangles and anchors of the picture's blocks.
	/// </summary>
	public class AtxFileInfo
	{
		/// <summary>
		/// The flip/rotate/mask request of the picture; only carried here for the renderer.
		/// </summary>
		public class ImageFlipAttribute
		{
		}

		public AtxImageBase atxImage { get; protected set; }

		/// <summary>
		/// The picture (dif) name, e.g. "ev01,a,2".
		/// </summary>
		public string FileName { get; protected set; }

		public ImageFlipAttribute imageFlipAttribute { get; protected set; }

		/// <summary>
		/// Asks for readable textures when Load reads the image.
		/// </summary>
		public bool IsTextureReadable { get; set; }

		/// <summary>
		/// Block id to draw; -1 draws every block of the name.
		/// </summary>
		internal int Id { get; private set; }

		/// <summary>
		/// True places the blocks by their canvas position; false from the picture's own top-left.
		/// </summary>
		internal bool PosMode { get; private set; }

		public int TextureCount { get; protected set; }
		public AtxMeshGroup.TextureSet[] TextureSets { get; protected set; }
		public Rect BoundingBox { get; protected set; } = Rect.zero;
		public List<RectInt> RectangleList { get; protected set; } = new List<RectInt>();
		public Vector2 Anchor { get; protected set; } = Vector2.zero;

		/// <summary>
		/// The anchor as written in the file (canvas pixels).
		/// </summary>
		public Vector2 EmbeddedAnchor { get; protected set; } = Vector2.zero;

		public int Width { get; protected set; }
		public int Height { get; protected set; }
		public List<Vector3> Vertices { get; protected set; }
		public List<Vector2> Uvs { get; protected set; }
		public int[] StartIndex { get; protected set; }
		public List<int> IndexList { get; protected set; }

		/// <summary>
		/// A scene picture: every block of the name, at its canvas position. The image is read in
		/// Load.
		/// </summary>
		public AtxFileInfo(string dif, ImageFlipAttribute flip)
		{
			FileName = dif;
			imageFlipAttribute = flip;
			Id = -1;
			PosMode = true;
		}

		public AtxFileInfo(AtxImageBase atx, string filename, int id, ImageFlipAttribute flip, bool posMode = false)
		{
			atxImage = atx;
			FileName = filename;
			Id = id;
			imageFlipAttribute = flip;
			PosMode = posMode;
		}

		public virtual AtxMeshGroup NewAtxMeshGroup()
		{
			return new AtxMeshGroup();
		}

		protected virtual AtxImageBase ReadAtxImageFromFile(string baseName)
		{
			return FileManager.Instance.ReadAtxImage(FileTag.Image, baseName, !IsTextureReadable);
		}

		/// <summary>
		/// Without an image, the candidates of FileManager.GetAtxBaseNames are read in turn.
		/// False when no image is read or the picture has no block.
		/// </summary>
		public bool Load()
		{
			if (atxImage == null)
			{
				foreach (var baseName in FileManager.Instance.GetAtxBaseNames(FileName))
				{
					atxImage = ReadAtxImageFromFile(baseName);
					if (atxImage != null)
					{
						break;
					}
				}
			}
			return LoadInfo();
		}

		public bool LoadInfo()
		{
			if (atxImage == null)
			{
				return false;
			}

			var group = NewAtxMeshGroup();
			group.Add(this);
			TextureCount = group.GetVertex(out var startIndex, out var vertices, out var uvs, out var indexList, out var textureSets);
			StartIndex = startIndex;
			Vertices = vertices;
			Uvs = uvs;
			IndexList = indexList;
			TextureSets = textureSets;

			BoundingBox = group.GetBoundingBox();
			RectangleList = new List<RectInt>();
			group.GetRectangleList(RectangleList);
			Anchor = group.GetAnchor();
			group.Dispose();

			Width = (int)BoundingBox.width;
			Height = (int)BoundingBox.height;

			var block = Id < 0 ? atxImage.GetBlockInfo(FileName) : atxImage.GetBlockInfo(FileName, Id);
			EmbeddedAnchor = block != null ? new Vector2(block.anchorX, block.anchorY) : Vector2.zero;

			return TextureCount > 0;
		}
	}
}
