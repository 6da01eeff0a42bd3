/*
 * Singleton front end for saving and loading. It owns named SaveLoad containers, three of them
 * created at initialization, and turns a container's data into file bytes behind an 8-byte header:
 * a 4-byte signature and a 4-byte little-endian format version. CurrentFormatVersion is global
 * state read by SaveBuffer.Pack and Unpack, so it is set when the header is created or checked,
 * before any packing or unpacking. During Load the active container is kept in currentSaveLoad, so
 * SaveBuffer can route loaded objects to it for OnAfterLoad.
 */
using DalraDor.File;
using System;
using System.Collections.Generic;
using System.IO;

namespace DalraDor.File
{
    /// <summary>
    /// セーブ情報を統括する機能
    /// </summary>
    public class SaveLoadManager : SingletonClass<SaveLoadManager>
    {
        // 現在のセーブデータ形式のバージョン
        private const SaveFormat SystemFormatVersion = SaveFormat.Ver_1_10;
        // 現在ロードしているセーブデータ形式
        public SaveFormat CurrentFormatVersion {get; private set; }

        // --------------------------
        // 共通的に使用している名前
        // --------------------------
        public static string strSaveTypeSystem = "system";
        public static string strSaveTypeGame = "game";
        public static string strSaveTypeStep = "step";

        private Dictionary<string, SaveLoad> SaveTypes = new Dictionary<string, SaveLoad>();

        // エラーメッセージ
        public ErrorMessage ErrorMessage = new ErrorMessage();

        // セーブファイルフォーマットの署名
        private byte[] SaveFormatSignature = new byte[]
        {
            // 'C', 'S', 'F', 'V'
            0x43, 0x53, 0x46, 0x56
        };


        /// <summary>
        /// バージョンによらず初めてのデータを構築できるようにするためにデフォルト変数を構築する
        /// </summary>
        protected override void _Initialize()
        {
            // 基本セーブ情報を構築する
            AddSaveType(strSaveTypeSystem);
            AddSaveType(strSaveTypeGame);
            AddSaveType(strSaveTypeStep);
        }


        /// <summary>
        /// セーブコンテナを追加する。コンテナによって保存データを別にするなどを想定している。
        /// </summary>
        /// <param name="key"></param>
        public bool AddSaveType(string key)
        {
            // Returns false for an existing key, leaving that container and its registered objects
            // intact.
            if (SaveTypes.ContainsKey(key))
            {
                return false;
            }
            SaveTypes[key] = new SaveLoad();

            return true;
        }

        /// <summary>
        /// セーブするデータを登録する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="key"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool AddSaveObject(string type, string key, ISaveData obj)
        {
            // An unknown container name returns false rather than creating the container.
            if (!SaveTypes.TryGetValue(type, out var saveLoad))
            {
                return false;
            }

            return saveLoad.Add(key, obj);
        }

        /// <summary>
        /// セーブデータを削除する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool RemoveSaveObject(string type, string key)
        {
            if (!SaveTypes.TryGetValue(type, out var saveLoad))
            {
                return false;
            }

            return saveLoad.Remove(key);
        }

        /// <summary>
        /// セーブファイルを作る
        /// </summary>
        /// <param name="type"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool Save(string type, string path)
        {
            var data = GetSaveData(type);
            if(data == null)
            {
                return false;
            }

            // An unknown container gives null data and false. Any exception while creating the
            // directory or writing the file also returns false.
            try
            {
                Utility.CreateDir(path, false);

                using (var fileStream = System.IO.File.Create(path))
                {
                    fileStream.Write(data, 0, data.Length);
                }
            }
            catch { return false; }

            return true;
        }

        /// <summary>
        /// セーブデータを作成する
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public byte[] GetSaveData(string type)
        {
            if (!SaveTypes.TryGetValue(type, out var saveLoad))
            {
                return null;
            }

            // ヘッダ部分を差し込む (created first: it sets the version that OnSave packs with)
            var headerData = SaveLoadManager.Instance.CreateSaveFormatVersion(SaveFormat.Ver_1_10);
            var data = saveLoad.OnSave();
            using (var ms = new MemoryStream())
            {
                ms.Write(headerData, 0, headerData.Length);

                ms.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// ファイルをセーブデータからロードする
        /// </summary>
        /// <param name="type"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool Load(string type, string path)
        {
            byte[] data;
            try
            {
                // ファイルを開く
                using (System.IO.FileStream fileStream = System.IO.File.OpenRead(path))
                {
                    // Reads the whole file into memory before any parsing.
                    data = new byte[fileStream.Length];
                    fileStream.Read(data, 0, data.Length);
                }
            }
            catch (Exception)
            {
                // 何かエラー
                return false;
            }

            return Load(type, data);
        }

        /// <summary>
        /// セーブデータをロードする
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Load(string type, byte[] data)
        {
            ErrorMessage.ClearError();
            if (!SaveTypes.TryGetValue(type, out var saveLoad))
            {
                return false;
            }

            // バージョンチェック
            var tempData = data;
            // Returns 8 when the signature matches and 0 otherwise. It always sets
            // CurrentFormatVersion, to Unknown when there is no header or the version is not
            // recognized.
            int readOffset = SaveLoadManager.Instance.CheckSaveFormatVersion(tempData);
            // Headerless data is passed on unchanged and is then unpacked with the positional
            // layout, since Unknown is not Ver_1_10.
            if(readOffset > 0)
            {
                int readLength = tempData.Length - readOffset;
                tempData = new byte[readLength];
                System.Array.Copy(data, readOffset, tempData, 0, readLength);
            }

            // currentSaveLoad is set only for the duration of OnLoad, so AddSaveDataObject calls
            // made during it reach the right container.
            currentSaveLoad = saveLoad;
            var ret = saveLoad.OnLoad(tempData);
            ErrorMessage.AddError(saveLoad.Errors);
            currentSaveLoad = null;

            return ret;
        }

        /// <summary>
        /// デバッグ用のテキストを作成する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public SaveDebugText GetDebugText(string type, byte[] data)
        {
            if (!SaveTypes.TryGetValue(type, out var saveLoad))
            {
                return null;
            }

            var ret = new SaveDebugText();
            saveLoad.OnDebug(data, ret);

            return ret;
        }

        public void DebugOutput(string type, string path, byte[] data)
        {
        }

        // 現在のロード中のセーブデータ
        private SaveLoad currentSaveLoad;
        public void AddSaveDataObject(ISaveData saveData)
        {
            // Outside Load there is no current container, and the call is ignored.
            if(currentSaveLoad != null)
            {
                currentSaveLoad.AddSaveDataObject(saveData);
            }
        }


        // セーブデータの先頭に付けるデータを作成する
        public byte[] CreateSaveFormatVersion(SaveFormat formatVersion)
        {
            // Side effect: creating a header also makes formatVersion the version that Pack will
            // use.
            CurrentFormatVersion = formatVersion;

            int ver = (int)formatVersion;
            using var ms = new MemoryStream();

            // 署名データ
            ms.Write(SaveFormatSignature, 0, SaveFormatSignature.Length);

            // バージョン情報
            int shift = 0;
            // Writes the version low byte first, so a version value of 0x0102 becomes 02 01 00 00.
            for (int i = 0; i < 4; i++)
            {
                // 下位から1バイトずつ取り出す
                byte val = (byte)((ver >> shift) & 0xFF);
                ms.WriteByte(val);
                shift += 8;
            }

            return ms.ToArray();
        }

        // 先頭データをチェックして、適したバージョンを返り値にセット
        // データがなければ0を返す
        public int CheckSaveFormatVersion(byte[] data)
        {
            // Reset first, so a failed check never leaves a previous load's version in place.
            CurrentFormatVersion = SaveFormat.Unknown;

            // 署名以下のデータなら、クリアする
            if (data.Length < 4 + 4) // sig + int
            {
                // Anything shorter than the 8-byte header is treated as headerless.
                return 0;
            }

            int offset = 0;

            // 署名検索
            foreach (var sig in SaveFormatSignature)
            {
                var val = data[offset++];
                if (val != sig)
                {
                    return 0;
                }
            }

            // バージョン情報を復元する
            int ver = 0;
            int shift = 0;
            // Same little-endian order as CreateSaveFormatVersion: bytes 02 01 00 00 give 0x0102.
            for (int i = 0; i < 4; i++)
            {
                var val = data[offset++];

                // 下位から1バイトずつ送る
                ver |= (val << shift);

                shift += 8;
            }

            // fromリストにあるかチェック
            foreach (var item in Enum.GetValues(typeof(SaveFormat)))
            {
                // Only a value equal to a SaveFormat member is accepted. Otherwise the version
                // stays Unknown, but the 8 header bytes are still skipped.
                if (item is SaveFormat format)
                {
                    if ((int)format == ver)
                    {
                        CurrentFormatVersion = format;
                        break;
                    }
                }
            }

            return 4 + 4;
        }
    }
}
