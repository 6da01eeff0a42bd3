/*
 * Decodes WebP bytes into an RGBA Texture2D through libwebp functions resolved once in the static
 * constructor. It returns null to decline any data it cannot handle.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace DalraDor
{
	/// <summary>
	/// WebP 画像の拡張テクスチャローダー (デコードは libwebp)
	/// WebP でないデータ、libwebp の無い環境、デコードできないデータは null を返し、File 側の LoadImage に任せる
	/// </summary>
	public static class LoaderWebP
	{
		static readonly IntPtr decodeRGBA;
		static readonly IntPtr free;

		static LoaderWebP()
		{
			// Tries the names in order and stops at the first library that loads; a missing export
			// leaves its pointer zero, which makes Loader decline.
			foreach (var name in new[] { "libwebp", "libwebp.so.7", "webp" })
			{
				if (NativeLibrary.TryLoad(name, typeof(LoaderWebP).Assembly, null, out var library))
				{
					NativeLibrary.TryGetExport(library, "WebPDecodeRGBA", out decodeRGBA);
					NativeLibrary.TryGetExport(library, "WebPFree", out free);
					break;
				}
			}
		}

		public static unsafe Texture2D Loader(string filename, byte[] data, bool texreadonly)
		{
			// "RIFF" ???? "WEBP"
			if (data == null || data.Length < 12 || data[0] != 'R' || data[1] != 'I' || data[2] != 'F' || data[3] != 'F'
				|| data[8] != 'W' || data[9] != 'E' || data[10] != 'B' || data[11] != 'P')
			{
				// Declines anything without a RIFF header and the WEBP form tag at bytes 8 to 11.
				return null;
			}
			if (decodeRGBA == IntPtr.Zero || free == IntPtr.Zero)
			{
				return null;
			}

			int width, height;
			byte* pixels;
			fixed (byte* p = data)
			{
				// The array is pinned only for the call; libwebp writes the size and returns a
				// buffer of its own that must be released with WebPFree.
				pixels = ((delegate* unmanaged<byte*, nuint, int*, int*, byte*>)decodeRGBA)(p, (nuint)data.Length, &width, &height);
			}
			if (pixels == null)
			{
				return null;
			}

			// libwebp は上の行から、テクスチャは下の行から並ぶ
			var raw = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
			{
				// Row y of the texture takes source row height-1-y; with height 4, texture row 0
				// is source row 3. The long cast keeps the byte offset from overflowing int.
				Marshal.Copy((IntPtr)(pixels + (long)(height - 1 - y) * width * 4), raw, y * width * 4, width * 4);
			}
			((delegate* unmanaged<byte*, void>)free)(pixels);

			// RGBA32 matches the four bytes per pixel copied above; no mipmaps are made.
			var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
			tex.LoadRawTextureData(raw);
			tex.Apply();
			tex.name = filename;
			return tex;
		}
	}
}
