/*
 * Images added through AddImage are held as raw bytes until Apply turns each one into a texture
 * and appends those that are not null to texture2D. Apply then empties the list, so a later Apply
 * only converts images added since.
 */
using DalraDor.File;
using DalraDor.TaskUtility;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor
{
    public class AtxImageForTask : AtxImage
    {
        /// <summary>
        /// キャッシュしているイメージをテクスチャに反映する
        /// </summary>
        public void Apply()
        {
            foreach (var image in Images)
            {
                var texture = image.CreateTexture();
                if (texture != null)
                {
                    texture2D.Add(texture);
                }
            }

            // Clearing after conversion stops a second Apply from rebuilding textures for images
            // that have already been handled.
            Images.Clear();
        }
        protected override bool AddImage(string textureName, byte[] data)
        {
            //イメージを格納
            var image = new ImageCache(textureName, data);
            Images.Add(image);
            return true;
        }

        //イメージデータ
        private List<ImageCache> Images = new List<ImageCache>();
    }
}
