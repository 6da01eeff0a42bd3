/*
 * Reads one file straight from a folder on disk, joining BaseFolder and Filename with "/". Bytes,
 * streams, textures and sizes use System.IO on that path and report read failures through
 * FileReadError. Audio and video go through a file URL computed once in the constructor. Audio is
 * fetched by a UnityWebRequest that ReadAudio runs to completion synchronously, and video by
 * pointing a VideoPlayer at the URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;

namespace DalraDor.File {
    public class FileRaw : File {
        string BaseFolder;
        string Url;
        AudioClip audioClip = null;

        public FileRaw( string baseFolder, string name, Package.PackageType package = Package.PackageType.Unknown ) {
            BaseFolder = baseFolder;
            Filename = name;
            packageType = package;
            // Computed only once, so BaseFolder and Filename must already be set at this point.
            Url = ToURL();
        }

        public override Texture2D ReadTexture2D(bool texreadonly = true) {
            var uri = ToFullPath();

            try {
                var buffer = System.IO.File.ReadAllBytes(uri);
                if (buffer == null) {
                    return null;
                }

                var tex = MakeTexture2D(Filename, buffer, texreadonly);
                return tex;
            } catch {
                FileReadError(uri);
                return null;
            }
        }

        public override AudioClip ReadAudio() {
            // Drives the coroutine by hand instead of through a MonoBehaviour. The inner isDone
            // loop keeps MoveNext returning true, so this loop blocks until the request ends. The
            // audioClip field keeps the last result.
            var enumerator = GetAudio();
            if (enumerator != null) {
                while (enumerator.MoveNext()) ;
            }
            return audioClip;
        }

        public override bool ReadVideo(VideoPlayer vp) {
            var uri = ToFullPath();
            if (!System.IO.File.Exists(uri)) {
                FileReadError(uri);
                return false;
            }

            // Only existence is checked here; the player loads from the URL itself.
            vp.source = UnityEngine.Video.VideoSource.Url;
            vp.url = Url;
            return true;
        }

        public override Stream GetStream() {
            var uri = ToFullPath();
            try {
                // The open FileStream is handed to the caller, who must dispose it.
                FileStream stream = System.IO.File.OpenRead( uri );                
                return stream;
            }catch {
                FileReadError( uri );
                return null;
            }
        }

        public override void TaskReadBytes( Action<byte[]> callback ) {
            // The read and the callback both run on a thread-pool thread, not the Unity main
            // thread, and this method returns before the read finishes.
            var task = System.Threading.Tasks.Task.Run(() => {
                callback.Invoke(ReadBytes());
            });
        }

        public override byte[] ReadBytes() {
            var uri = ToFullPath();
            try {
                byte[] filedata = null;
                using( FileStream stream = System.IO.File.OpenRead( uri ) ) {
                    // The buffer size is taken from the stream length at the time the file is
                    // opened.
                    filedata = new byte[stream.Length];
                    stream.Read( filedata, 0, filedata.Length );
                }
                return filedata;
            } catch {
                FileReadError( uri );
                return null;
            }
        }

        public override void Dispose() {
        }

        string ToURL() {            
            string url = "";
            // Android, iOS and Standalone get three slashes after "file:", while other platforms
            // get two.
            switch (Platform.Get())
            {
                case Platform.platform.Android:
                case Platform.platform.iOS:
                case Platform.platform.Standalone:
                    url = "file:///" + BaseFolder + "/" + Filename;
                    break;
                default:
                    url = "file://" + BaseFolder + "/" + Filename;
                    break;
            }
            return url;
        }

        public string ToFullPath() {
            string path = BaseFolder + "/" + Filename;
            return path;
        }

        IEnumerator GetAudio() {
            // The clip is always decoded as Ogg Vorbis, whatever the file's extension.
            using( UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip( Url, AudioType.OGGVORBIS ) ) {
                yield return www.SendWebRequest();

                while( !www.isDone ) {
                    yield return 0;
                }

                // Only a network error clears the clip; any other outcome goes to GetContent.
                if( www.isNetworkError ) {
                    audioClip = null;
                } else {
                    audioClip = DownloadHandlerAudioClip.GetContent( www );
                }
            }
        }

        public override int GetSize() {
            // Unlike the readers, a missing file is not caught here; FileInfo.Length throws
            // FileNotFoundException.
            var info = new System.IO.FileInfo(ToFullPath());
            return (int)info.Length;
        }
    }
}
