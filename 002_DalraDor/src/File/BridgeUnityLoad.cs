/*
 * Keeps a tag, file name and default callback together so that a byte read can be started later
 * through FileManager's task read.
 */
using System;

namespace DalraDor.File
{
    /// <summary>
    /// ブリッジされたファイルからUnityLoadを呼ぶ用
    /// </summary>
    public class BridgeUnityLoad
    {
        //ファイル読み込みコールバック
        public Action<byte[]> Callback;
        public string TagName;
        public string FileName;

        public BridgeUnityLoad(string tag, string fileName, Action<byte[]> callback)
        {
            TagName = tag;
            FileName = fileName;
            Callback = callback;
        }

        /// <summary>
        /// 読み込みを開始する
        /// </summary>
        /// <param name="callback">予約と実行で違う処理をするとき</param>
        public void Load(Action<byte[]> callback)
        {
            // A null argument falls back to the callback given to the constructor, so the same
            // object can be reserved with one handler and run with another.
            if (callback == null)
            {
                callback = Callback;
            }
            FileManager.Instance.TaskReadBytes(TagName, FileName, callback);
        }
    }
}
