/*
 * Resolves a logical data type plus a file name into a package path and reads that file through
 * PackageManager. ReadInfoTable must succeed first: it parses a JSON table into FolderInfo and
 * caches the default data type that lookups fall back to. Each reader follows the same steps.
 * FindSubInfo picks the sub-folder entry, MakeAccessPath joins folder and name, SearchFile opens a
 * File that is disposed after the read, and any failed step yields null, false, zero or Unknown.
 * The ATX helpers and path getters build on these same lookups.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Networking;
using DalraDor;

namespace DalraDor.File
{
    public class FileManager : SingletonClass<FileManager>
    {
        private const string ErrorLogFile = "cs_error.log";        
        /// <summary>
        /// Null until ReadInfoTable parses a table. IsEnable reports this, and FindDataType
        /// dereferences it, so lookups made before a successful load fail.
        /// </summary>
        private FolderInfo folderInfo = null;

        /// <summary>
        /// The data type stored under the empty tag; FindDataType returns it whenever a requested
        /// tag is not in the table.
        /// </summary>
        FolderInfo.DataType defaultDataType = null;

        /// <summary>
        /// 読み込んだフォルダ＆Ext情報をアクセスする用。
        /// </summary>
        public FolderInfo FolderInfo
        {
            get { return folderInfo; }
        }

        public static string CurrentDataPath { get; private set; }

        public bool IsEnable
        {
            get { return folderInfo != null; }
        }

        /// <summary>
        /// メモ:カレントパス、ファイルパス関連を担当させるにはちょっと早計な意匠だった感じはある。
        /// デフォルトパスを取得して置くだけでファイル読み込みのたびに参照する必要がなくちょっと最適化を図っていたりするので、無くすのも手間かと。
        /// </summary>
        public FileManager()
        {
            // Cached in the static property. GetPath reads this copy, while GetFileFullPath reads
            // PackageManager.CurrentDataPath directly.
            CurrentDataPath = PackageManager.CurrentDataPath;
        }

        public void Log(string str) {
        }

        /// <summary>
        /// ファイル情報を記したjsonファイルの読み込み。ゲーム開始時に必ず実行して下さい。アクセスする元情報を読み込みます。
        /// </summary>
        /// <returns>The info table.</returns>
        /// <param name="path">Path.</param>
        public bool ReadInfoTable( string path ) {
            using( var f = PackageManager.Instance.SearchFile( path ) ) {
                if( f == null ) {
                    Log( "ReadInfoTable : file [" + path + "] can not read." );
                    return false;
                }

                string jsonText = f.ReadString();
                if( jsonText == null ) {
                    Log( "ReadInfoTable : read string is null" );
                    return false;
                }

                // JsonUtility is only available inside the Unity runtime; elsewhere the project's
                // Json deserializer parses the same text.
                if (Platform.IsRunningOnUnity())
                {
                    this.folderInfo = JsonUtility.FromJson<FolderInfo>(jsonText);
                }
                else
                {
                    this.folderInfo = Json.Deserialize<FolderInfo>(jsonText);
                }

                // A failed file search or read leaves any earlier table in place, but a null parse
                // result clears it and IsEnable turns false.
                if( folderInfo == null ) {
                    Log( "ReadInfoTable : json read error" );
                    return false;
                }

                // Evaluated after folderInfo is replaced. If the new table has no empty-tag entry,
                // FindDataType falls back to the previous default, which is null on the first
                // load.
                this.defaultDataType = FindDataType( "" );
            }

            return true;
        }

        public Texture2D ReadTexture2D( string dataType, string filename, bool texreadonly = true) {
            Texture2D tex = null;

            // filename is passed by ref, so the name used to build the access path is whatever
            // FindSubInfo leaves in it; the same holds for every caller below.
            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return null;            

            string accessPath = MakeAccessPath( si, filename );

            using( var f = PackageManager.Instance.SearchFile( accessPath ) ) {
                if( null == f )
                    return null;

                tex = f.ReadTexture2D(texreadonly);
            }

            return tex;
        } 

        public Texture2D ReadTexture2D( string dataType, string filename, out Package.PackageType packageType ) {
            Texture2D tex = null;

            // Set before any lookup so the out value is defined on every early return.
            packageType = Package.PackageType.Unknown;

            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return null;

            string accessPath = MakeAccessPath( si, filename );


            using( var f = PackageManager.Instance.SearchFile( accessPath ) ) {
                if( null == f )
                    return null;

                tex = f.ReadTexture2D();      
                // Records which package the file came from, read before f is disposed.
                packageType = f.packageType;
            }

            return tex;
        }

        public AudioClip ReadAudio( string dataType, string filename ) {
            AudioClip clip = null;

            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return null;

            string accessPath = MakeAccessPath( si, filename );

            using( var f = PackageManager.Instance.SearchFile( accessPath ) ) {
                if( null == f )
                    return null;

                clip = f.ReadAudio();
            }

            return clip;
        }

        public bool ReadVideo( string dataType, string filename, VideoPlayer videoPlayer ) {
            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return false;

            string accessPath = MakeAccessPath( si, filename );

            using( var f = PackageManager.Instance.SearchFile( accessPath ) ) {
                if( f != null ) {
                    // The File configures the VideoPlayer itself and returns false when its video
                    // cannot be found.
                    return f.ReadVideo( videoPlayer );
                }
            }

            return false;
        }
        
        // デフォルトのテキストエンコードでStringを返す
        public string ReadString( string dataType, string filename )
        {
            string str = null;
            var si = FindSubInfo(dataType, ref filename);
            if (si == null)
            {
                return null;
            }

            string accessPath = MakeAccessPath(si, filename);            
            using (var f = PackageManager.Instance.SearchFile(accessPath))
            {
                if (null == f)
                {
                    return null;
                }

                str = f.ReadString();
            }

            return str;
        }

        public void TaskReadBytes( string dataType, string filename, Action<byte[]> callback ) {
            byte[] buffer = null;

            var si = FindSubInfo( dataType, ref filename );
            if( si != null ) {
                string accessPath = MakeAccessPath( si, filename );
                using( var f = PackageManager.Instance.SearchFile( accessPath ) ) {
                    if( f != null ) {
                        // On success the File invokes the callback itself, possibly later or on
                        // another thread; every failed lookup calls it synchronously with null
                        // below.
                        f.TaskReadBytes( callback );
                        return;
                    }
                }
            }
            callback (null);
        }

        public byte[] ReadBytes( string dataType, string filename ) {
            byte[] buffer = null;

            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return null;

            string accessPath = MakeAccessPath( si, filename );
            
            using( var f = PackageManager.Instance.SearchFile( accessPath ) ) {
                if( null == f )
                    return null;

                buffer = f.ReadBytes();
            }

            return buffer;
        }

        public Stream GetStream( string dataType, string filename ) {
            Stream stream = null;

            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return null;

            string accessPath = MakeAccessPath( si, filename );

            using( var f = PackageManager.Instance.SearchFile( accessPath ) ) {
                if( null == f )
                    return null;

                // The returned stream outlives the disposed File and belongs to the caller; for
                // raw disk files it is an open FileStream.
                stream = f.GetStream();
            }

            return stream;
        }

        public AtxImage ReadAtxImage( string dataType, string filename, bool texreadonly = true )
        {
            // The stream route is tried first, and only that route sets IsTextureReadable from
            // texreadonly; ReadBytes is used when no stream can be opened.
            var stream = GetStream(dataType, filename);
            if (stream == null)
            {                           
                var bytes = ReadBytes(dataType, filename);
                if (bytes == null)
                {
                    return null;
                }

                var atxImg = new AtxImage();
                if (!atxImg.Load(bytes, filename))
                {
                    return null;
                }
                return atxImg;
            }
            else
            {
                var atximg = new AtxImage();
                atximg.IsTextureReadable = !texreadonly;
                if (!atximg.Load(stream, filename))
                {
                    return null;
                }
                return atximg;
            }
        }

        /// <summary>
        /// Loads any AtxImageBase subtype from bytes. default(T), which is null for classes, comes
        /// back when the file is missing or Load fails.
        /// </summary>
        public T ReadAtxImage<T>( string dataType, string filename ) where T : AtxImageBase, new()
        {
            var bytes = ReadBytes(dataType, filename);
            if (bytes == null)
            {
                return default(T);
            }

            var atxImg = new T();
            if (!atxImg.Load(bytes, filename))
            {
                return default(T);
            }

            return atxImg;
        }


        public AtxImage ReadAtxImage( byte[] data, string filename )
        {
            // Returns null only when data is null.
            if (data == null)
            {
                return null;
            }

            var atxImg = new AtxImage();
            atxImg.Load(data, filename);
            return atxImg;
        }
        public T ReadAtxImage<T>( byte[] data, string filename ) where T : AtxImageBase, new()
        {
            if (data == null)
            {
                return default(T);
            }

            var atxImg = new T();
            atxImg.Load(data, filename);
            return atxImg;
        }

        /// <summary>
        /// ファイル名からベース名を切り抜く。
        /// </summary>
        public string GetAtxBaseName(string fileName)
        {
            // Example: "chara/a,b,c.png" gives "a,b,c.png", splits into "a", "b" and "c.png", and
            // returns "ab". A name without commas, such as "a.png", is returned whole, extension
            // included.
            string patternedFileName = Path.GetFileName(fileName);
            var patterns = patternedFileName.Split(',');
            if (patterns.Length == 0)
            {
                return null;
            }
            else if (patterns.Length == 1)
            {
                return patterns[0];
            }
            else
            {
                return patterns[0] + patterns[1];
            }
        }

        /// <summary>
        /// ファイル名から基準画像ファイルの候補を返す。
        /// </summary>
        public string[] GetAtxBaseNames(string fileName)
        {
            // Dictionary keys remove duplicates, so at most two candidates come back.
            var list = new Dictionary<string, bool>();
            string basefileName = GetAtxBaseName(fileName);
            if (!string.IsNullOrWhiteSpace(basefileName))
            {
                list[basefileName] = true;
            }
            // Underscores are treated like commas: "bg_night_01" yields "bg_night_01" first and
            // then "bgnight".
            if (fileName.Contains("_"))
            {
                fileName = fileName.Replace('_', ',');
                basefileName = GetAtxBaseName(fileName);
                if (!string.IsNullOrWhiteSpace(basefileName))
                {
                    list[basefileName] = true;
                }
            }
            return list.Keys.ToArray();
        }
        
        /// <summary>
        /// 拡張子付きのファイル名のみのパスを作成
        /// </summary>
        public string GetFilePath(string dataType, string filename)
        {
            // Returns the name as FindSubInfo leaves it, or null when no sub entry matches; no
            // folder is prepended.
            var subinfo = FindSubInfo(dataType, ref filename);
            if (subinfo == null)
            {
                return null;
            }
            return filename;
        }

        /// <summary>
        /// carchive内の相対パスを返す
        /// </summary>
        public string GetFileRelativePath(string dataType, string filename)
        {
            var data = FindDataType(dataType);
            var subinfo = data?.FindSubInfo(ref filename);
            if (subinfo == null)
            {
                return null;
            }
            
            // Example: sub path "image/bg", name "room" and ext "png" give "image/bg/room.png" on
            // a forward-slash platform; any extension already on the name is replaced.
            var relativeFilePath = Path.Combine(subinfo.path, filename);
            return Path.ChangeExtension(relativeFilePath, data.ext);;
        }

        /// <summary>
        /// ファイルの場所をフルパスで返す
        /// </summary>
        public string GetFileFullPath(string dataType, string filename)
        {
            var data = FindDataType(dataType);
            var subinfo = data?.FindSubInfo(ref filename);
            if (subinfo == null)
            {
                return null;
            }
            
            // Same as the relative path, but rooted at PackageManager.CurrentDataPath rather than
            // the cached static copy.
            var fullPath = Path.Combine(PackageManager.CurrentDataPath, subinfo.path, filename);
            return Path.ChangeExtension(fullPath, data.ext);;
        }

        public DateTime GetFileTime( string dataType, string filename ) {
            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return DateTime.MinValue;

            // Joins with "/" directly instead of going through MakeAccessPath.
            string accessPath = si.path + "/" + filename;
            return PackageManager.Instance.GetFileTime( accessPath );
        }

        /// <summary>
        /// Unknown tags resolve to the default data type, so a caller may get the empty-tag entries
        /// rather than null; null comes back only when no default exists either.
        /// </summary>
        public FolderInfo.DataType FindDataType( string dataType )
        {
            return this.folderInfo[ dataType ] ?? defaultDataType;
        }

        public FolderInfo.SubInfo FindSubInfo( string dataType, ref string filename )
        {
            var data = FindDataType( dataType );
            return data?.FindSubInfo( ref filename );
        }

        public string GetPath( string tagName, string fileName = "" ) {
            // Unlike FindDataType, there is no default fallback here, so an unknown tag returns
            // null.
            var data = folderInfo[tagName];
            if( data != null ) {
                FolderInfo.SubInfo subInfo = data.FindSubInfo( ref fileName );
                if( subInfo != null ) {
                    // An empty fileName yields the folder path itself, for example CurrentDataPath
                    // joined with "image/bg".
                    if( string.IsNullOrEmpty( fileName ) )
                        return CombinePath(CurrentDataPath, subInfo.path);
                    else
                        return CombinePath(CurrentDataPath, subInfo.path, fileName);
                }
            }
            return null;
        }
        /// <summary>
        /// Backslashes become forward slashes before Path.Combine, and the elements of the passed
        /// array are overwritten in place.
        /// </summary>
        public static string CombinePath(params string[] paths)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                paths[i] = paths[i].Replace('\\', '/');
            }
            return System.IO.Path.Combine(paths);
        }


        public int GetFileSize(string dataType, string filename) {
            var size = 0;
            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return 0;

            // Joins with "/" directly, as GetFileTime does.
            using( var file = PackageManager.Instance.SearchFile( si.path + "/" + filename ) ) {
                if( file == null )
                    return 0;

                size = file.GetSize();
            }
            return size;
        }

        public string GetFileComment( string dataType, string filename ) {
            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return "";

            // Returns "" rather than null when no sub entry matches.
            return si.comment;
        }

        /// <summary>
        /// Example: path "image/bg" with "room" gives "image/bg/room"; an empty or null path leaves
        /// the name alone, so no leading slash is added.
        /// </summary>
        string MakeAccessPath( FolderInfo.SubInfo info, string filename ) {
            string accessPath;
            if( string.IsNullOrEmpty( info.path ) ) {
                accessPath = filename;
            } else {
                accessPath = info.path + "/" + filename;
            }
            return accessPath;
        }

        public Package.PackageType GetPackageType(string dataType, string filename) {
            AudioClip clip = null;

            var si = FindSubInfo( dataType, ref filename );
            if( si == null )
                return Package.PackageType.Unknown;

            string accessPath = MakeAccessPath( si, filename );

            return PackageManager.Instance.GetPackageType( accessPath );
        }

    }
}
