/*
 * Holds raw image bytes for a named file and converts them into a Texture2D when asked. Expanded
 * data is loaded as raw pixels with the stored size and format; otherwise the bytes are decoded
 * through FileMem. The raw bytes are released after conversion, so later calls have no data to
 * work from.
 */
using UnityEngine;

namespace DalraDor.File
{
    /// <summary>
    /// タスク用のイメージ管理クラス
    /// </summary>
    public class ImageCache
    {
        /// <summary>
        /// 未展開状態のデータ
        /// </summary>
        public byte[] RawData { get; protected set; }
        public TextureFormat Format { get; protected set; } = TextureFormat.ARGB32;
        public int Width { get; protected set; } = 0;
        public int Height { get; protected set; } = 0;
        public bool IsExpanded { get; protected set; } = false;
        public string FileName { get; protected set; } = "";

        /// <summary>
        /// 生データをイメージキャッシュ化する
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <param name="data">生テクスチャデータ</param>
        public ImageCache(string filename, byte[] data)
        {
            FileName = filename;
            RawData = data;
        }

        /// <summary>
        /// テクスチャに変換する
        /// </summary>
        public Texture2D CreateTexture()
        {
            Texture2D texture = null;
            if (IsExpanded == true)
            {
                // 展開済みのテクスチャ
                texture = new Texture2D(Width, Height, Format, false);
                texture.LoadRawTextureData(RawData);
                texture.Apply();
            }
            else
            {
                // 通常テクスチャのメモリ展開
                using var file = new FileMem(FileName, RawData);
                texture = file.ReadTexture2D(true);
            }

            //メモリの開放
            RawData = null;

            return texture;
        }
    }
}
