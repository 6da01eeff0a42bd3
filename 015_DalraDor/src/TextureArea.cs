using UnityEngine;

namespace DalraDor
{
    /// <summary>
    /// RenderTexture の中の領域 (UV、左上原点)
    /// </summary>
    public class TextureArea
    {
        public RenderTexture Texture { get; private set; }
        /// <summary>領域の左上 (UV)</summary>
        public Vector2 Offset { get; private set; }
        /// <summary>領域の大きさ (UV)</summary>
        public Vector2 Size { get; private set; }

        public TextureArea(RenderTexture texture)
        {
            Texture = texture;
            Size = Vector2.one;
        }

        /// <summary>
        /// 正方形のテクスチャ (一辺 textureSize) の中の領域
        /// </summary>
        public void SetArea(int textureSize, Vector2Int offset, Vector2Int size)
        {
            SetArea(textureSize, textureSize, offset, size);
        }

        /// <summary>
        /// ピクセルの領域を UV にする。256x256 の (64, 128) から 64x64 は Offset (0.25, 0.5)、Size (0.25, 0.25)
        /// </summary>
        public void SetArea(int width, int height, Vector2Int offset, Vector2Int size)
        {
            Offset = new Vector2((float)offset.x / width, (float)offset.y / height);
            Size = new Vector2((float)size.x / width, (float)size.y / height);
        }
    }
}
