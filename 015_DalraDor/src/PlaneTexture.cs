/*
 * Holds where and how large a texture region is drawn; the constructor copies the texture, offset
 * and size from a TextureArea.
 */
using UnityEngine;

namespace DalraDor
{
    public class PlaneTexture
    {
        /// <summary>表示位置</summary>
        public Vector3 Position;
        /// <summary>表示サイズ</summary>
        public Vector3 Size;

        /// <summary>テクスチャ</summary>
        public RenderTexture Texture;
        /// <summary>テクスチャのオフセット</summary>
        public Vector2 UVOffset;
        /// <summary>テクスチャのサイズ</summary>
        public Vector2 UVSize;

        public PlaneTexture(Vector2 position, Vector2 size, TextureArea textureArea)
        {
            // The Vector2 arguments widen to Vector3 with z set to 0.
            Position = position;
            Size = size;
            Texture = textureArea.Texture;
            UVOffset = textureArea.Offset;
            UVSize = textureArea.Size;
        }
    }
}
