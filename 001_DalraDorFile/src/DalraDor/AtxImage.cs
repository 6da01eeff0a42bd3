// ATX file layout (the engine's own image container). Little-endian; "string" is a
// BinaryWriter string (7-bit encoded byte length, then UTF-8).
//
//   uint32  signature             'A','T','X','1'
//   int32   canvas width, height  pixels
//   int32   block count, then per block:
//     string  name                picture (dif) name, e.g. "ev01,a,2"; compared lower case
//                                 without folder/extension
//     int32   id                  pattern / part number within the name
//     int32   priority            depth order
//     int32   offsetX, offsetY    top-left on the canvas (pixels, y downward)
//     int32   width, height
//     int32   anchorX, anchorY    anchor point on the canvas
//     int32   textureNo           index into the texture list below
//     string  blendMode           4-character key: "norm", "mul ", "scrn", "dark" ...
//     float   u0, v0, u1, v1      UV of the block's top-left and bottom-right corners
//                                 (Unity convention, v = 0 at the texture's bottom)
//   int32   attribute count, then per attribute:
//     int32   id, x, y, width, height, color
//   int32   texture count, then per texture:
//     string  name
//     int32   byte count, then the bytes of an image file (PNG/JPG, or a format a registered
//             File.ExpansionTextureLoader decodes)
//
// The file names an image under its base name (FileManager.GetAtxBaseName: "ev01,a,2" is in
// "ev01a"); AtxFileInfo picks the blocks of one name (and id) and builds their mesh.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using DalraDor.File;

namespace DalraDor
{
	/// <summary>
	/// ATX image with its textures decoded as the file is read.
	/// </summary>
	public class AtxImage : AtxImageBase
	{
		/// <summary>
		/// Textures of disposed images, destroyed on the main thread (DalraDor.FixedUpdate), since
		/// Dispose may run on any thread.
		/// </summary>
		public static ConcurrentQueue<UnityEngine.Object> DestroyQueue { get; } = new ConcurrentQueue<UnityEngine.Object>();

		/// <summary>
		/// In texture number order.
		/// </summary>
		public List<Texture2D> texture2D { get; } = new List<Texture2D>();

		/// <summary>
		/// Keeps the decoded pixels readable (GetPixel). Set before Load.
		/// </summary>
		public bool IsTextureReadable { get; set; } = false;

		int lockCount = 0;
		bool disposeRequested = false;

		/// <summary>
		/// While locked (in use), Dispose waits for the last Unlock.
		/// </summary>
		public void Lock()
		{
			Interlocked.Increment(ref lockCount);
		}

		public void Unlock()
		{
			if (Interlocked.Decrement(ref lockCount) <= 0 && disposeRequested)
			{
				Release();
			}
		}

		public override void Dispose()
		{
			disposeRequested = true;
			if (Volatile.Read(ref lockCount) <= 0)
			{
				Release();
			}
		}

		void Release()
		{
			lock (texture2D)
			{
				foreach (var texture in texture2D)
				{
					if (texture != null)
					{
						DestroyQueue.Enqueue(texture);
					}
				}
				texture2D.Clear();
			}
		}

		protected override bool AddImage(string textureName, byte[] data)
		{
			using (var file = new FileMem(textureName, data))
			{
				var texture = file.ReadTexture2D(!IsTextureReadable);
				if (texture == null)
				{
					return false;
				}
				texture2D.Add(texture);
			}
			return true;
		}
	}
}
