using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Video;

namespace DalraDor.File {
    /// <summary>
    /// One file found in a package. Each package type supplies its own reads; the texture decode
    /// and the text read are shared here.
    /// </summary>
    public abstract class File : IDisposable {
        /// <summary>
        /// Decodes image data that Texture2D.LoadImage does not know. Returns null when the data is
        /// not in its format.
        /// </summary>
        public delegate Texture2D ExpansionTextureLoader(string filename, byte[] data, bool texreadonly);

        static readonly List<ExpansionTextureLoader> expansionTextureLoaders = new List<ExpansionTextureLoader>();

        public string Filename { get; protected set; }

        public Package.PackageType packageType { get; protected set; } = Package.PackageType.Unknown;

        public static void RegistExpansionTextureLoader(ExpansionTextureLoader loader) {
            lock (expansionTextureLoaders) {
                expansionTextureLoaders.Add(loader);
            }
        }

        /// <summary>
        /// Registered loaders are tried first, in order; the first texture one returns wins.
        /// Otherwise the data goes to Texture2D.LoadImage, and a failed decode gives null.
        /// </summary>
        protected static Texture2D MakeTexture2D(string filename, byte[] data, bool texreadonly) {
            ExpansionTextureLoader[] loaders;
            lock (expansionTextureLoaders) {
                loaders = expansionTextureLoaders.ToArray();
            }
            foreach (var loader in loaders) {
                var expanded = loader(filename, data, texreadonly);
                if (expanded != null) {
                    return expanded;
                }
            }

            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(data, texreadonly)) {
                UnityEngine.Object.Destroy(tex);
                FileReadError(filename);
                return null;
            }
            tex.name = filename;
            return tex;
        }

        protected static void FileReadError(string path) {
            Debug.LogError("file read error : " + path);
        }

        /// <summary>
        /// デフォルトのテキストエンコード(UTF-8、BOMがあればそれに従う)で読む。読めなければnull。
        /// </summary>
        public string ReadString() {
            var data = ReadBytes();
            if (data == null) {
                return null;
            }
            using (var reader = new StreamReader(new MemoryStream(data))) {
                return reader.ReadToEnd();
            }
        }

        public abstract Texture2D ReadTexture2D(bool texreadonly = true);

        public abstract AudioClip ReadAudio();

        public abstract bool ReadVideo(VideoPlayer vp);

        public abstract Stream GetStream();

        public abstract void TaskReadBytes(Action<byte[]> callback);

        public abstract byte[] ReadBytes();

        public abstract int GetSize();

        public abstract void Dispose();
    }
}
