/*
 * Serves one named asset out of a loaded Unity AssetBundle through the common File interface, so
 * callers can read textures, audio, video or raw bytes without knowing where the data lives. Every
 * reader first checks that a bundle was supplied and then loads the asset by Filename. Raw bytes
 * come from a TextAsset, and GetStream and the .bytes texture path both reuse ReadBytes.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Video;

namespace DalraDor.File {
    public class FileAssetBundle : File {
        AssetBundle assetBundle;

        public FileAssetBundle(string name, AssetBundle ab, Package.PackageType package = Package.PackageType.Unknown)
        {
            Filename = name;
            assetBundle = ab;
            packageType = package;
        }

        public override Texture2D ReadTexture2D(bool texreadonly = true) {
            if (assetBundle == null) {
                return null;
            }
            // The suffix test ignores case, so a name such as "Face.BYTES" is treated as raw image
            // data stored in a TextAsset and decoded through MakeTexture2D.
            string temp = Filename.ToLower();
            if (temp.EndsWith(".bytes")) {
                var data = ReadBytes();
                if (data != null) {
                    return MakeTexture2D(Filename, data, texreadonly);
                }
            }
            // Reached for ordinary names, and also when a .bytes name has no TextAsset behind it;
            // in both cases the bundle is asked for a native Texture2D of the same name.
            return assetBundle.LoadAsset<Texture2D>(Filename);
        }

        public override AudioClip ReadAudio() {
            if (assetBundle == null) {
                return null;
            }
            return assetBundle.LoadAsset<AudioClip>(Filename);
        }

        public override bool ReadVideo(VideoPlayer vp) {
            if (assetBundle == null) {
                return false;
            }
            var clip = assetBundle.LoadAsset<VideoClip>(Filename);
            if (clip == null) {
                return false;
            }

            vp.clip = clip;
            return true;
        }

        public override Stream GetStream() {
            var bytes = ReadBytes();
            if (bytes == null) {
                return null;
            }
            return new MemoryStream(bytes);
        }

        public override void TaskReadBytes( Action<byte[]> callback ) {
            if (assetBundle != null) {
                // Asynchronous counterpart of ReadBytes. The callback fires from the request's
                // completed event with the TextAsset bytes, or with null when the asset is missing
                // or is not a TextAsset. When no request could be made, the callback is called at
                // once with null.
                var request = assetBundle.LoadAssetAsync<TextAsset> (Filename);
                if (request != null) {
                    request.completed += (obj) => {
                        var ta = request.asset as TextAsset;
                        if (ta != null) {
                            callback (ta.bytes);
                        } else {
                            callback (null);
                        }
                    };
                    return;
                }
            }
            callback (null);
        }

        public override byte[] ReadBytes() {
            if (assetBundle == null) {
                return null;
            }
            var ta = assetBundle.LoadAsset<TextAsset>(Filename);
            if (ta == null) {
                return null;
            }
            return ta.bytes;
        }

        /// <summary>
        /// Nothing is released here; the bundle passed to the constructor is left loaded.
        /// </summary>
        public override void Dispose() {
        }

        public override int GetSize() {
            if (assetBundle == null) {
                return 0;
            }
            // Loads the TextAsset on every call just to count its bytes, so the size is that of
            // the raw data, and 0 for a missing or non-TextAsset asset.
            var ta = assetBundle.LoadAsset<TextAsset>(Filename);
            if (ta == null) {
                return 0;
            }
            return ta.bytes.Length;
        }
    }
}
