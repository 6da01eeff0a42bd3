using System.Collections.Generic;
using System.IO;

namespace DalraDor
{
	/// <summary>
	/// An ATX image: the layout read from the file, and the textures a derived class keeps
	/// through AddImage. The file layout is described at the top of AtxImage.cs.
	/// </summary>
	public abstract class AtxImageBase
	{
		/// <summary>
		/// 'A','T','X','1' read as a little-endian int.
		/// </summary>
		public const uint Signature = 0x31585441;

		public LayoutInfo layoutInfo { get; protected set; } = new LayoutInfo();

		/// <summary>
		/// Bytes of texture data the file carried.
		/// </summary>
		public int DataSize { get; protected set; } = 0;

		public string Name { get; protected set; } = "";

		/// <summary>
		/// Notes added for debugging (where the image came from).
		/// </summary>
		public List<string> Notes { get; } = new List<string>();

		public void SetName(string name)
		{
			Name = name;
		}

		public void AddName(string name)
		{
			Notes.Add(name);
		}

		public bool Load(byte[] data, string filename = null)
		{
			if (data == null)
			{
				return false;
			}
			return Load(new MemoryStream(data, false), filename);
		}

		/// <summary>
		/// Reads the whole file and closes the stream. False for a wrong signature, data cut short,
		/// or a texture AddImage refuses; the layout read so far is then kept.
		/// </summary>
		public bool Load(Stream stream, string filename = null)
		{
			if (stream == null)
			{
				return false;
			}
			if (filename != null)
			{
				Name = filename;
			}
			try
			{
				using (var reader = new BinaryReader(stream))
				{
					if (reader.ReadUInt32() != Signature)
					{
						return false;
					}

					var layout = new LayoutInfo();
					layoutInfo = layout;
					layout.Canvas.Width = reader.ReadInt32();
					layout.Canvas.Height = reader.ReadInt32();

					int blockCount = reader.ReadInt32();
					for (int i = 0; i < blockCount; i++)
					{
						var block = new LayoutInfo.BlockInfo();
						block.name = LayoutInfo.ToBlockName(reader.ReadString());
						block.id = reader.ReadInt32();
						block.priority = reader.ReadInt32();
						block.offsetX = reader.ReadInt32();
						block.offsetY = reader.ReadInt32();
						block.width = reader.ReadInt32();
						block.height = reader.ReadInt32();
						block.anchorX = reader.ReadInt32();
						block.anchorY = reader.ReadInt32();
						block.textureNo = reader.ReadInt32();
						block.blendMode = reader.ReadString();
						block.u0 = reader.ReadSingle();
						block.v0 = reader.ReadSingle();
						block.u1 = reader.ReadSingle();
						block.v1 = reader.ReadSingle();
						layout.Block.Add(block);
					}

					int attributeCount = reader.ReadInt32();
					for (int i = 0; i < attributeCount; i++)
					{
						var attribute = new LayoutInfo.AttributeInfo();
						attribute.id = reader.ReadInt32();
						attribute.x = reader.ReadInt32();
						attribute.y = reader.ReadInt32();
						attribute.width = reader.ReadInt32();
						attribute.height = reader.ReadInt32();
						attribute.color = reader.ReadInt32();
						layout.Attribute.Add(attribute);
					}

					int textureCount = reader.ReadInt32();
					for (int i = 0; i < textureCount; i++)
					{
						string textureName = reader.ReadString();
						int size = reader.ReadInt32();
						var data = reader.ReadBytes(size);
						if (data.Length != size)
						{
							return false;
						}
						DataSize += size;
						if (!AddImage(textureName, data))
						{
							return false;
						}
					}
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Called once per texture of the file, in file order; texture numbers count in that order.
		/// </summary>
		protected abstract bool AddImage(string textureName, byte[] data);

		public abstract void Dispose();

		/// <summary>
		/// The first block of the picture name, whatever its id.
		/// </summary>
		public LayoutInfo.BlockInfo GetBlockInfo(string name)
		{
			var key = LayoutInfo.ToBlockName(name);
			return layoutInfo.Block.Find(b => b.name == key);
		}

		public LayoutInfo.BlockInfo GetBlockInfo(string name, int id)
		{
			var key = LayoutInfo.ToBlockName(name);
			return layoutInfo.Block.Find(b => b.name == key && b.id == id);
		}

		public LayoutInfo.CanvasInfo GetCanvasInfo()
		{
			return layoutInfo.Canvas;
		}

		public List<LayoutInfo.AttributeInfo> GetAttributeInfoList()
		{
			return layoutInfo.Attribute;
		}
	}
}
