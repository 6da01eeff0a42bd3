/*
 * Loads atx images for Unity, first from the file cache and then from file. ReadAtxImageFromFile
 * looks in the "IMAGE" cache category. A cached decoded image is reused, or cached raw bytes are
 * decoded. It falls back to FileManager when the cache misses or the cached content fails. Any
 * AtxImage it returns has its textures set to clamp wrapping.
 */
using System;
using DalraDor.File;
using UnityEngine;

namespace DalraDor
{
    internal class AtxFileInfoUnity : AtxFileInfo
    {
        public AtxFileInfoUnity(string dif, ImageFlipAttribute flip) : base(dif, flip)
        {
        }

        public AtxFileInfoUnity(AtxImageBase atx, string filename, int id, ImageFlipAttribute flip = null, bool posMode = false) : base(atx, filename, id, flip, posMode)
        {
        }

        public override AtxMeshGroup NewAtxMeshGroup()
        {
            return new AtxMeshGroup();
        }

        /// <summary>
        /// Returns null only when neither the cache nor the file read yields an image, and every
        /// failure is logged under the base name.
        /// </summary>
        protected override AtxImageBase ReadAtxImageFromFile(string baseName)
        {
            var fm = FileManager.Instance;
            AtxImageBase atx = null;

            // The `as` cast makes a cached entry of any other type count as a cache miss.
            var cacheBridgeFile = FileCacheManager.Instance.CacheReadFile("IMAGE", baseName) as BridgeFileAtx;
            if (cacheBridgeFile != null)
            {
                atx = cacheBridgeFile.AtxImage;
                if (atx != null)
                {
                    try
                    {
                        // Only an AtxImageForTask needs Apply, and other cached image types are
                        // returned as they are. If Apply throws, the image is read from file
                        // again.
                        var atxImage = atx as AtxImageForTask;
                        atxImage?.Apply();
                        DalraDor.Log("atx [" + baseName + "] : cache atx hit!");
                    }
                    catch (Exception)
                    {
                        DalraDor.Log("atx [" + baseName + "] : cache atx hit : exception error");
                        // This retry passes true as the third argument, while the cache-miss path
                        // passes !IsTextureReadable.
                        atx = fm.ReadAtxImage("IMAGE", baseName, true);
                        atx?.SetName(baseName);
                    }
                }
                else
                {
                    // The cache holds only raw bytes, so they are decoded here. If Load fails, the
                    // file is read instead.
                    atx = new AtxImage();
                    if (atx.Load(cacheBridgeFile.FileData, null))
                    {
                        DalraDor.Log("atx [" + baseName + "] : cache data hit!");
                    }
                    else
                    {
                        atx = fm.ReadAtxImage("IMAGE", baseName, true);
                        DalraDor.Log("atx [" + baseName + "] : cache data hit : read error");
                        atx?.SetName(baseName);
                    }
                }
            }
            else
            {
                atx = fm.ReadAtxImage("IMAGE", baseName, !IsTextureReadable);
                if (atx != null)
                {
                    atx.AddName("cache miss");
                    DalraDor.Log("atx [" + baseName + "] : cache miss!");
                    atx.SetName(baseName);
                }
                else
                {
                    DalraDor.Log("atx [" + baseName + "] : file load error!");
                }
            }

            if (atx == null)
            {
                return null;
            }

            // With Clamp, sampling past a texture edge repeats the edge pixels instead of tiling
            // the texture.
            if (atx is AtxImage tex)
            {
                foreach (var t in tex.texture2D)
                {
                    t.wrapMode = TextureWrapMode.Clamp;
                }
            }

            return atx;
        }
    }
}
