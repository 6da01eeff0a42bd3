/*
 * Gives one file tag, named by the string constants, a handle for reading its files and listing
 * the folders the info table assigns to it. The tag's data type is resolved once in the
 * constructor through FileManager, so the table must be loaded first. Reads and path queries
 * simply pass the tag on to FileManager. Listing asks PackageManager for the files or directories
 * under each sub-folder path; GetFiles caches the result per search state, and GetExistFile reuses
 * that cache to match names without extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DalraDor.File
{
    public class FileTag
    {
        // ここにファイル拡張子が違うファイルタグの一覧
        public const string Image = "IMAGE";
        public const string Scene = "SCENE";
        public const string Localize = "LOCALIZE";
        public const string Config = "CONFIG";
        public const string Sound = "SOUND";
        public const string SoundTag = "SOUNDTAG";
        public const string Movie = "MOVIE";
        public const string FeScript = "FESCRIPT";
        public const string WipeMask = "WIPE";
        public const string ParticleTex = "PARTICLETEX";
        public const string EmotionTable = "EMOTIONTABLE";
        public const string Table = "TABLE";
        public const string Python = "PYTHON";
        public const string Lua = "LUA";
        public const string CSharp = "CSHARP";
        
        // 以下、エフェクト関連    
        public const string Effekseer = "EFFEKSEER";
        public const string EfkTexture = "EFKTEX";
        public const string EfkSE = "EFKSE";
        public const string EfkModel = "EFKMODEL";

        // サウンドスクリプトのプラスα
        public const string SoundScript = "SOUNDSCRIPT";

        public const string PlaneMask = "PLANEMASK";

        // 以下、モーション関連
        public const string EmoteConfig = "M2CONFIG";
        public const string EmotePsz = "PSZ";

        // 以下、マウスカーソル
        public const string Cursor = "CURSOR";

        /// <summary>
        /// An unknown tag gets FileManager's default data type. It is null only when no default
        /// exists, and then Extension and the listings throw when they dereference it.
        /// </summary>
        FolderInfo.DataType dataType;

        /// <summary>
        /// TopOnly and Exist are both zero, meaning no flags: the direct files of each sub-folder,
        /// sorted, with extensions.
        /// </summary>
        [Flags]
        public enum Search
        {
            ChildFolder = 0x_0001,
            Directory = 0x_0002,
            DontSort = 0x_0004,
            // 拡張子を除いた名前で列挙する（同名は一つ）
            NoExtensionFile = 0x_0008,
            // フラグなし：直下のファイルのみ
            TopOnly = 0,
            Exist = 0,
        }
        /// <summary>
        /// The state of the cached fileList; GetExistFile reuses whichever state was listed last.
        /// </summary>
        Search currentSearchState = 0;
        List<string> fileList = null;

        public string TagName { get; private set; }
        public string PrefixName { get; private set; }

        public string Extension
        {
            get
            {
                return dataType.ext;
            }
        }        

        public FileTag( string tagName, string prefixName = "" )
        {            
            TagName = tagName;
            PrefixName = prefixName;
            dataType = FileManager.Instance.FindDataType(tagName);
        }

        public string ReadFile(string fileName)
        {            
            return FileManager.Instance.ReadString(TagName, fileName);
        }

        public byte[] ReadBytes(string fileName)
        {
            return FileManager.Instance.ReadBytes(TagName, fileName);
        }

        public void TaskReadFile(string fileName, Action<byte[]> callback)
        {
            FileManager.Instance.TaskReadBytes(TagName, fileName, callback);
        }

        public string GetFilePath(string fileName)
        {            
            return FileManager.Instance.GetFilePath(TagName, fileName);
        }

        public string GetFileRelativePath(string fileName)
        {            
            return FileManager.Instance.GetFileRelativePath(TagName, fileName);
        }

        public string GetFileFullPath(string fileName)
        {            
            return FileManager.Instance.GetFileFullPath(TagName, fileName);
        }

        public DateTime GetFileTime(string fileName) {
            return FileManager.Instance.GetFileTime( TagName, fileName );
        }

        public string GetReferenceDirectory() {
            if(dataType == null) {
                return null;
            }
            var prefix = PrefixName;
            // A copy of PrefixName is passed because FindSubInfo takes it by ref, so the property
            // keeps its value.
            var info = dataType.FindSubInfo(ref prefix );
            return info != null ? info.path : null;
        }

        // カレントフォルダに存在するファイルを探して返す
        public List<string> GetFiles(Search state = 0)
        {
            // Calling again with the same state returns the same list instance without rescanning,
            // so files added on disk since then are not seen.
            if (fileList != null && currentSearchState == state)
            {
                return fileList;
            }
            if (fileList == null)
            {
                fileList = new List<string>();
            }            
            else
            {
                // A different state refills the same instance, so lists returned earlier change
                // their contents too.
                fileList.Clear();
            }
            currentSearchState = state;

            // Entries from all sub-folders are appended in table order; with NoExtensionFile,
            // names already added by an earlier sub-folder are dropped.
            foreach (var sub in dataType.sub)
            {
                AddFileEntry(fileList, sub, state);
            }

            if( !state.HasFlag( Search.DontSort ) ) {
                fileList.Sort( );
            }
            return fileList;
        }

        public List<string> GetPrefixFiles(string prefix, Search state = 0) {
            var list = new List<string>();
            // Builds a fresh, uncached list from the single sub entry FindPrefix returns, or an
            // empty list when there is none.
            var subInfo = dataType.FindPrefix( prefix );
            if( subInfo != null ) {
                AddFileEntry( list, subInfo, state );
            }
            if( !state.HasFlag( Search.DontSort ) ) {
                list.Sort( );
            }
            return list;
        }

        // stateにDirectoryが指定されていた場合はフォルダのパスを追加する
        void AddFileEntry(List<string> list, FolderInfo.SubInfo subInfo, Search state)
        {
            var path = subInfo.path;
            var childFolder = state.HasFlag(Search.ChildFolder);
            IEnumerable<string> files;
            // The Directory flag switches from files to directories; ChildFolder is passed on as
            // the recursive flag in both cases.
            if (!state.HasFlag(Search.Directory))
            {
                files = PackageManager.Instance.GetFileList( path, childFolder );
            } else
            {
                files = PackageManager.Instance.GetDirectoryList( path, childFolder );
            }

            if (state.HasFlag(Search.NoExtensionFile))
            {
                // Example: "a.png", "a.txt" and "b.png" become "a" and "b". ToList evaluates the
                // filter against list before AddRange starts adding to that same list.
                files = files.Select(f => Path.ChangeExtension(f, null)).Distinct().Where(f => !list.Contains(f)).ToList();
            }
            list.AddRange(files);
        }

        /// <summary>
        /// 引数のfileNameに対し、拡張子を除いたファイル名で一致したものを返す
        /// ねんのためファイル名が.bytesで終わっていたら取り除く。
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetExistFile(string fileName)
        {
            // Uses the cached listing for the last search state, scanning first if there is none
            // yet.
            var list = GetFiles(currentSearchState);
            // The argument is compared whole against extensionless names, so it must be given
            // without an extension; for example "Room" matches "bg/room.png.bytes" and returns
            // "bg/room.png".
            var picName = fileName.ToLower();
            foreach (var file in list)
            {
                var temp = file;
                // This suffix check is case-sensitive, whereas the name comparison below is
                // lowercased.
                if (temp.EndsWith(".bytes"))
                {
                    temp = file.Remove(temp.LastIndexOf(".bytes"));
                }
                var filename = Path.GetFileNameWithoutExtension(temp).ToLower();
                if (filename == picName)
                {
                    return temp;
                }
            }
            return null;
        }

        public string GetExistFile(string[] files)
        {
            // Candidates are tried in array order and the first hit wins.
            foreach(var file in files)
            {
                var result = GetExistFile(file);
                if(result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
