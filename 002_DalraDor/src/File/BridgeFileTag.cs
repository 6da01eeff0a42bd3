/*
 * Splits a tagged bridge file path into its tag and file name, and keeps the whole path as the
 * cache name.
 */
using DalraDor.Command;
using DalraDor.TaskUtility;

namespace DalraDor.File
{
    /// <summary>
    /// TAGづけされたブリッジファイル
    /// </summary>
    public class BridgeFileTag : BridgeFileBase
    {
        //タグ名
        public string TagName { get; protected set; }
        //キャッシュから取得するための名前
        public string CacheName { get; protected set; }


        public BridgeFileTag(string path) : base(path)
        {
            // CacheName keeps the unsplit input, while FilePath is replaced below with only the
            // file part.
            CacheName = path;
            var (tag, fileName) = CommandModel.SplitFileName(path);
            TagName = tag;
            FilePath = fileName;
        }
    }
}
