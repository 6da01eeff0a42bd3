/*
 * Wraps a byte array already held in memory as a File. Bytes, streams, sizes and textures come
 * straight from that array, while audio and video are not supported and return null and false.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Video;

namespace DalraDor.File {
    public class FileMem : File {

        byte[] Data = null;

        public FileMem( string name, byte[] data, Package.PackageType package = Package.PackageType.Unknown)
        {
            Filename = name;
            Data = data;
            packageType = package;
        }

        public override Texture2D ReadTexture2D(bool texreadonly = true)
        {
            if (Data == null)
            {
                return null;
            }
            var tex = MakeTexture2D(Filename, Data, texreadonly);
            return tex;
        }

        public override AudioClip ReadAudio() {
            return null;
        }

        public override bool ReadVideo(VideoPlayer vp) {
            return false;
        }

        public override Stream GetStream()
        {
            if(Data == null)
            {
                return null;
            }
            // Each call creates a new MemoryStream over the same array, so callers may dispose
            // their own stream independently.
            var stream = new MemoryStream(Data);
            return stream;
        }

        public override void TaskReadBytes(Action<byte[]> callback)
        {
            // Runs synchronously on the caller's thread, passing null when no data was given.
            callback.Invoke(Data);
        }

        public override byte[] ReadBytes()
        {
            // Returns the held array itself, so changes made by the caller show up in later reads.
            return Data;
        }

        public override void Dispose() {
        }

        public override int GetSize() {
            if (Data == null) {
                return 0;
            }
            return Data.Length;
        }
    }
}
