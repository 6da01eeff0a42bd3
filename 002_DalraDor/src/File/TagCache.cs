/*
 * Keeps one tag's bridge files in a dictionary keyed by FileKey, with a count kept on each cached
 * file. Adding a file whose key is already present counts up the cached entry instead of replacing
 * it. Removing counts it down and drops and disposes the entry only when CountDown reports true.
 * The indexer returns null for unknown keys, and Clear empties the dictionary without disposing
 * entries.
 */
using DalraDor.TaskUtility;
using System.Collections.Generic;

namespace DalraDor.File
{
    /// <summary>
    /// タグごとのキャッシュを管理
    /// </summary>
    public class TagCache
    {
        //保持しているタグ名
        public string TagName { get; protected set; }
        private FileTag fileTag;
        //キャッシュの取得に使えるキー候補
        public ICollection<string> Keys => files.Keys;
        private Dictionary<string, BridgeFileBase> files = new Dictionary<string, BridgeFileBase>();

        /// <summary>
        /// キャッシュからデータを取得する（主にサウンドで使う）
        /// </summary>
        public BridgeFileBase this[string key]
        {
            get
            {
                if (files.TryGetValue(key, out var file))
                {
                    return file;
                }
                return null;
            }
        }

        /// <summary>
        /// オブジェクト確保
        /// </summary>
        public TagCache(string tagName)
        {
            TagName = tagName;
            fileTag = new FileTag(tagName);
        }

        /// <summary>
        /// 存在判定
        /// </summary>
        public bool Exists(BridgeFileBase file)
        {
            return files.ContainsKey(file.FileKey);
        }

        /// <summary>
        /// キャッシュをとにかく削除する
        /// </summary>
        public void Clear()
        {
            files.Clear();
        }

        /// <summary>
        /// 指定ファイルをキャッシュに加える
        /// </summary>
        public void AddFile(BridgeFileBase file)
        {
            if (files.TryGetValue(file.FileKey, out var cahceFile))
            {
                // The object passed in is not stored; the instance cached first stays in place and
                // only its count grows.
                cahceFile.CountUp(1);
            }
            else
            {
                files[file.FileKey] = file;
            }
        }

        /// <summary>
        /// ファイルの削除を試みる
        /// </summary>
        public bool RemoveFile(BridgeFileBase file)
        {
            string key = file.FileKey;
            if (files.TryGetValue(key, out var cacheFile))
            {
                // The cached instance is counted down and disposed, not the argument, so any
                // object with the same key can release the entry.
                if (cacheFile.CountDown(1))
                {
                    files.Remove(key);
                    cacheFile.Dispose();
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
