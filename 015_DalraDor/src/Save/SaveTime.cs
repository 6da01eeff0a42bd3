/*
 * Keeps, as a singleton, the UTC time at which each save slot number was last stamped, and
 * persists the table as SaveInfo.json in the system-setting save area. Initialize and LoadList
 * replace the in-memory table from disk, Update, Delete, Exchange and Copy edit it, and SaveList
 * writes it back through SaveIO with a hash. At runtime, lookups use a dictionary keyed by slot
 * number. JsonUtility does not serialize dictionaries, so the serialization hooks mirror the
 * dictionary into a list.
 */
using System;
using System.Collections.Generic;

using DalraDor.Config;

using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.Save
{
    ///<summary>
    /// Hold the time the file last saved.
    /// </summary>
    public class SaveTime : SingletonClass<SaveTime>
    {
        /// <summary>
        /// The list is what JsonUtility writes and reads; the map is what the rest of the code
        /// uses.
        /// </summary>
        [System.Serializable]
        public class SaveTimeInfo : ISerializationCallbackReceiver
        {
            [SerializeField]
            public List<FileInfo> SaveTimeInfoList = new List<FileInfo>();

            [NonSerialized]
            public Dictionary<int, FileInfo> SaveTimeInfoMap = new Dictionary<int, FileInfo>();

            /// <summary>
            /// シリアライズ時のフックイベント
            /// </summary>
            public void OnBeforeSerialize()
            {
                // Rebuilt from scratch each time so removed slots do not linger; each entry's No
                // is rewritten from its key, which labels entries moved by Exchange or Copy with
                // their new slot.
                SaveTimeInfoList.Clear();

                foreach (var pair in SaveTimeInfoMap)
                {
                    pair.Value.No = pair.Key;
                    SaveTimeInfoList.Add(pair.Value);
                }
            }

            /// <summary>
            /// デシリアライズ時のフックイベント
            /// </summary>
            public void OnAfterDeserialize()
            {
                // The map is rebuilt from the list and each DateTime is restored from its binary
                // form; two entries with the same No make Dictionary.Add throw.
                SaveTimeInfoMap.Clear();

                foreach (var pair in SaveTimeInfoList)
                {
                    pair.fileTime = DateTime.FromBinary(pair.binaryFileTime);
                    SaveTimeInfoMap.Add(pair.No, pair);
                }
            }

            /// <summary>
            /// 保存情報を作成する
            /// </summary>
            /// <param name="no">セーブデータ番号</param>
            public void Create(int no)
            {
                // An existing entry and its time are left untouched; a new entry is stamped with
                // the current time by its constructor.
                if (!SaveTimeInfoMap.ContainsKey(no))
                {
                    var info = new FileInfo(no);
                    SaveTimeInfoMap.Add(no, info);
                }
            }

            [Serializable]
            public class FileInfo
            {
                [SerializeField]
                public int No = 0;

                /// <summary>
                /// fileTime in DateTime.ToBinary form, which keeps its UTC kind; this is the field
                /// that survives the JSON round trip.
                /// </summary>
                public long binaryFileTime = 0L;

                [NonSerialized]
                public DateTime fileTime;

                public FileInfo()
                {
                }

                /// <summary>
                /// Copy constructor used by Exchange and Copy so that two slots never share one
                /// object.
                /// </summary>
                public FileInfo(FileInfo src)
                {
                    No = src.No;
                    binaryFileTime = src.binaryFileTime;
                    fileTime = src.fileTime;
                }

                public FileInfo(int no)
                {
                    No = no;
                    Update();
                }

                /// <summary>
                /// Stamps the current UTC time and keeps the binary twin in step.
                /// </summary>
                public void Update()
                {
                    fileTime = DateTime.UtcNow;
                    binaryFileTime = fileTime.ToBinary();
                }

                public DateTime GetTime()
                {
                    // Converts the stored UTC time to the machine's local zone.
                    return TimeZoneInfo.ConvertTimeFromUtc(fileTime, TimeZoneInfo.Local);
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by LoadList when a saved list exists.
        /// </summary>
        private SaveTimeInfo saveInfo = new SaveTimeInfo();

        private static string saveInfoFileName = "SaveInfo.json";

        public void Initialize()
        {
            LoadList();
        }

        public void LoadList()
        {
            // When the file is missing, the current table is kept as it is.
            using (var io = SaveIO.Create(SaveIO.GetSystemSettingName(), SaveIO.AccessMode.Read))
            {
                if (io.IsExist(saveInfoFileName))
                {
                    var info = io.ReadString(saveInfoFileName, true);
                    saveInfo = JsonUtility.FromJson<SaveTimeInfo>(info);
                }
            }
        }

        public void SaveList()
        {
            using (var io = SaveIO.Create(SaveIO.GetSystemSettingName(), SaveIO.AccessMode.Write))
            {
                // ToJson triggers OnBeforeSerialize, so the list reflects the map at this moment.
                var json = JsonUtility.ToJson(saveInfo);
                io.WriteString(saveInfoFileName, json);
            }
        }

        /// <summary>
        /// Update senario start time.
        /// </summary>
        public void Update(int no)
        {
            // Both branches leave the slot stamped with the current UTC time; nothing is persisted
            // until SaveList.
            var map = saveInfo.SaveTimeInfoMap;

            if (map.ContainsKey(no))
            {
                map[no].Update();
            }
            else
            {
                // Create it.
                saveInfo.Create(no);
            }
        }

        /// <summary>
        /// Gets the senario start time.
        /// </summary>
        public DateTime GetTime(int no)
        {
            var map = saveInfo.SaveTimeInfoMap;
            if (map.ContainsKey(no))
            {
                return map[no].GetTime();
            }

            // An unknown slot yields DateTime.MinValue.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Delete senario start time.
        /// </summary>
        public void Delete(int no)
        {
            var map = saveInfo.SaveTimeInfoMap;
            if (map.ContainsKey(no))
            {
                map.Remove(no);
            }
        }

        /// <summary>
        /// Exchange the time for each number.
        /// </summary>
        public void Exchange(int from, int to)
        {
            var map = saveInfo.SaveTimeInfoMap;
            SaveTimeInfo.FileInfo fromInfo = null;
            SaveTimeInfo.FileInfo toInfo = null;

            if (map.ContainsKey(from))
            {
                // Copies are taken before both keys are deleted, and a missing side stays missing:
                // with only slot 1 present, from=1 and to=2 leave only slot 2, holding slot 1's
                // time.
                fromInfo = new SaveTimeInfo.FileInfo(map[from]);
            }
            if (map.ContainsKey(to))
            {
                toInfo = new SaveTimeInfo.FileInfo(map[to]);
            }

            Delete(from);
            Delete(to);

            // Add cannot meet a duplicate here because both keys were just removed.
            if (fromInfo != null) { map.Add(to, fromInfo); }
            if (toInfo != null) { map[from] = toInfo; }
        }

        /// <summary>
        /// Copy the time for each number.
        /// </summary>
        public void Copy(int from, int to)
        {
            var map = saveInfo.SaveTimeInfoMap;
            SaveTimeInfo.FileInfo fromInfo = null;

            // A missing source leaves the target untouched.
            if (!map.ContainsKey(from)) { return; }
            fromInfo = new SaveTimeInfo.FileInfo(map[from]);

            Delete(to);

            map.Add(to, fromInfo);
        }
    }
}
