/*
 * Manages one save container, a set of ISaveData objects each under a unique key, saved and loaded
 * in registration order. OnSave serializes each object into its own SaveBuffer and stores those
 * bytes as entries of one outer SaveBuffer. OnLoad reverses this, then calls OnAfterLoad on each
 * object registered through AddSaveDataObject while loading. Errors are kept in the inherited
 * ErrorMessage.
 */
using DalraDor.File;
using System.Collections.Generic;

namespace DalraDor.File
{
    public class SaveLoad : ErrorMessage
    {
        // ---------------------
        // 保存する機能
        // ---------------------
        private Dictionary<string, ISaveData> SaveObjects = new Dictionary<string, ISaveData>();

        // ---------------------
        // 保存する順序
        // ---------------------
        private List<string> SaveObjectList = new List<string>();


        public SaveLoad()
        {
        }

        /// <summary>
        /// Duplicate keys are rejected so the order list and the dictionary stay in step.
        /// </summary>
        public bool Add(string key, ISaveData obj)
        {
            if (SaveObjects.ContainsKey(key))
            {
                return false;
            }

            SaveObjectList.Add(key);
            SaveObjects[key] = obj;
            return true;
        }

        public bool Remove(string key)
        {
            SaveObjectList.Remove(key);
            return SaveObjects.Remove(key);
        }

        public byte[] OnSave()
        {
            var saveBuffer = new SaveBuffer();
            foreach (var key in SaveObjectList)
            {
                var obj = SaveObjects[key];
                var buffer = new SaveBuffer();
                // OnSaveDataProcess is called without isNeedPack, so an object without pack keys
                // is saved unpacked.
                if (buffer.OnSaveDataProcess(obj))
                {
                    saveBuffer[key] = buffer.ToByteArray();
                }
            }

            return saveBuffer.ToByteArray();
        }

        public bool OnLoad(byte[] saveData)
        {
            ClearError();

            SaveBuffer saveBuffer = SaveBuffer.FromByteArray(saveData);
            if (saveBuffer == null)
            {
                AddError("buffer is null");
                return false;
            }

            bool isSucceed = true;

            // Filled through SaveLoadManager.AddSaveDataObject while OnLoadDataProcess runs. The
            // manager forwards those calls only while its Load has made this instance current.
            loadObjects = new List<ISaveData>();

            // Every registered key must be present in the data. A missing entry or an undecodable
            // inner buffer aborts at once, and objects already loaded then get no OnAfterLoad. A
            // failure inside OnLoadDataProcess is recorded and loading continues with the next
            // object.
            foreach (var key in SaveObjectList)
            {
                var obj = SaveObjects[key];
                var data = saveBuffer[key];
                if (data == null)
                {
                    AddError("object [" + key + "] not found");
                    return false;
                }

                var buffer = SaveBuffer.FromByteArray(data);
                if (buffer == null)
                {
                    AddError("object [" + key + "] buffer error");
                    return false;
                }

                if (!buffer.OnLoadDataProcess(obj))
                {
                    AddError("object [" + key + "] error");
                    AddErrorWithIndent(buffer.Errors);
                    isSucceed = false;
                }
            }

            // 事後処理
            foreach (var iSaveData in loadObjects)
            {
                iSaveData.OnAfterLoad();
            }

            return isSucceed;
        }

        public bool OnPreviewLoad(byte[] saveData)
        {
            // Only checks that the outer buffer decodes; no registered object is touched.
            SaveBuffer saveBuffer = SaveBuffer.FromByteArray(saveData);
            if (saveBuffer == null)
            {
                return false;
            }

            return true;
        }

        public void OnDebug(byte[] saveData, SaveDebugText text)
        {
            SaveBuffer saveBuffer = SaveBuffer.FromByteArray(saveData);
            if (saveBuffer == null)
            {
                text.Add("データがありません");
                return;
            }

            loadObjects = new List<ISaveData>();

            // Walks the keys found in the data rather than the registered keys, so the listing
            // shows what the data holds. The first unknown or undecodable entry ends the listing.
            foreach (var key in saveBuffer.Keys)
            {
                if (!SaveObjects.TryGetValue(key, out var obj))
                {
                    text.Add(key + ":ロード対象のオブジェクトが登録されていません");
                    return;
                }
                var localsaveBuffer = SaveBuffer.FromByteArray(saveBuffer[key]);
                if (localsaveBuffer == null)
                {
                    text.Add(key + ":データの展開が出来ません");
                    return;
                }

                text.Add("[" + key + "]");
                localsaveBuffer.OnDebugDataProcess(obj, text);

            }
        }

        private List<ISaveData> loadObjects;
        /// <summary>
        /// Requires loadObjects to have been created by OnLoad or OnDebug first.
        /// </summary>
        public void AddSaveDataObject(ISaveData saveData)
        {
            loadObjects.Add(saveData);
        }
    }
}
