/*
 * Holds the CsCamera objects by key, and drives their per-frame Update. PushStatus and PopStatus
 * snapshot and restore each camera's current visual status, matching cameras by key. For saving,
 * each camera is written into its own sub-buffer, stored as a byte array under the camera's key.
 * Loading reads those entries back for the keys that exist now.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor
{
    public class CameraManager : KeyManager<CameraManager, CsCamera>, ISaveData
    {
        /// <summary>
        /// Null except between PushStatus and PopStatus.
        /// </summary>
        Dictionary<string, CameraVisualStatus> statusBuffer;

        public void Update()
        {
            foreach (var pair in objectList)
            {
                pair.Value.Update();
            }
        }

        /// <summary>
        /// A negative index gives "cam " with a trailing space. An index of 3 gives "cam 3".
        /// </summary>
        public string GetKeyString(int index)
        {
            if (index < 0)
                return "cam ";
            return $"cam {index}";
        }

        public void PushStatus()
        {
            // A new dictionary is made on each push, so a second push replaces the earlier
            // snapshot.
            statusBuffer = new Dictionary<string, CameraVisualStatus>();
            foreach (var pair in objectList)
            {
                var key = pair.Key;
                var camera = pair.Value;

                var status = new CameraVisualStatus();
                // A copy is taken, so later changes to the live status do not alter the snapshot.
                status.Copy(camera.VisualStatusSet.Now);
                statusBuffer[key] = status;
            }
        }

        public void PopStatus()
        {
            if (null == statusBuffer)
                return;

            foreach (var pair in objectList)
            {
                var key = pair.Key;
                var camera = pair.Value;

                // Cameras added after the push have no entry and keep their status.
                if (statusBuffer.TryGetValue(key, out CameraVisualStatus status))
                {
                    var newStatus = camera.VisualStatusSet.Now as CameraVisualStatus;
                    newStatus.Copy(status);
                    newStatus.SetUpdate();
                }
            }
            // Cleared so that a second pop without a push does nothing.
            statusBuffer = null;
        }

        /// <summary>セーブ用追加データ </summary>
        public void OnSaveData(SaveBuffer saveBuffer)
        {
            foreach (var key in Keys)
            {
                if (saveBuffer.isDebug)
                {
                    saveBuffer.AddError($"[{key}]");
                }

                var subBuffer = new SaveBuffer();
                subBuffer.OnSaveDataProcess(this[key], false);
                // Each camera's data is nested as bytes under its key.
                saveBuffer[key] = subBuffer.ToByteArray();

                if (saveBuffer.isDebug && subBuffer.IsError)
                {
                    saveBuffer.AddErrorWithIndent(subBuffer.Errors);
                }
            }
        }

        /// <summary>デバッグテキスト出力 </summary>
        public void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            List<string> keys = new List<string>(Keys);
            // A sorted copy of the keys keeps the debug text in a stable order.
            keys.Sort();

            text.Add($"[{nameof(CameraManager)}]");
            foreach (var key in keys)
            {
                var subBuffer = SaveBuffer.FromByteArray(saveBuffer[key]);
                if (subBuffer != null)
                {
                    text.Add($"{key}:");
                    subBuffer.OnDebugDataProcess(this[key], text);
                }
            }
        }

        /// <summary>セーブパックに関わるキー </summary>
        public List<string> GetSavePackKeys()
        {
            return null;
        }

        /// <summary>読み込み </summary>
        public bool OnLoadData(SaveBuffer saveBuffer)
        {
            bool isSuccess = true;
            foreach (var key in Keys)
            {
                saveBuffer.DebugKey(key);
                SaveBuffer subBuffer = SaveBuffer.FromByteArray(saveBuffer[key]);
                // A key with no readable entry is skipped and does not count as a failure.
                if (subBuffer != null)
                {
                    var camera = this[key];
                    camera.GetSavePackKeys();
                    // Once any camera fails, the result stays false, but the remaining cameras are
                    // still loaded.
                    isSuccess &= subBuffer.OnLoadDataProcess(camera);
                    saveBuffer.DebugError(subBuffer);
                }
            }
            return isSuccess;
        }

        /// <summary>読み込み後処理 </summary>
        public bool OnAfterLoad()
        {
            return true;
        }
    }
}
