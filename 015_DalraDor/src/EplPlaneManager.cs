/*
 * Keeps Epl and Efk planes by string key, with keys built as "epl " plus an index. It can swap a
 * key's plane for one of another layer type while keeping parent and status, and can take and
 * restore a snapshot of every plane's current status. Saving writes one sub-buffer per plane under
 * "key:tag", where tag is "epl" or "efk". Loading splits that key, rebuilds the plane with the
 * type for the tag, then restores it from its sub-buffer.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Linq;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor
{
    /// <summary>
    /// Efk/Epl用プレーンマネージャー
    /// </summary>
    public class EplPlaneManager : KeyManager<EplPlaneManager, CsEplPlane> , ISaveData
    {
        /// <summary>
        /// ステータスバッファ
        /// </summary>
        private Dictionary<string, CommonVisualStatus> statusBuffer = null;

        /// <summary>
        /// Maps each plane type to the tag written after the colon in save keys. A plane of any
        /// other type makes the lookup in OnSaveData throw KeyNotFoundException.
        /// </summary>
        private Dictionary<LayerType, string> PlaneTypes;


        /// <summary>
        /// 新規登録
        /// </summary>
        /// <param name="key"></param>
        /// <param name="newPlane"></param>
        public override void BeforeOverWrite(string key, CsEplPlane newPlane)
        {
            // Called before a key is overwritten. Storing the same instance again does nothing;
            // otherwise the new plane takes the old plane's status and the old plane is disposed.
            // Nothing is copied if the key was empty.
            CsEplPlane old = this[key];
            if (old == newPlane)
            {
                return;
            }

            if (old != null)
            {
                newPlane.CopyStatus(old);
                old.Dispose();
            }
        }

        /// <summary>
        /// 指定したインデックスのキーを文字列として取得する
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetKeyString(int index)
        {
            // Negative indexes give the bare prefix "epl " and others append the number, for
            // example 3 gives "epl 3".
            if (index < 0)
            {
                return "epl ";
            }

            return $"epl {index}";
        }

        /// <summary>
        /// 情報の無効化
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// Does nothing when the key has no plane, already has the requested type, or its status
        /// set is not a PlaneVisualStatusSet.
        /// </summary>
        private void ChangePlane(string key, LayerType type)
        {
            var target = this[key];
            if (target == null)
            {
                return;
            }

            if (target.LayerType == type)
            {
                return;
            }

            if (target.VisualStatusSet is PlaneVisualStatusSet)
            {
                CsEplPlane newPlane = null;

                if (type == LayerType.EplPlane)
                {
                    newPlane = new CsEplPlane();
                }
                else if (type == LayerType.EfkPlane)
                {
                    newPlane = new CsEfkPlane();
                }
                // A type other than the two handled ones leaves the existing plane in place.
                if (newPlane == null) return;

                CsLayerBase parent = null;
                if (target != null)
                {
                    parent = target.ParentLayer;
                }
                newPlane.SetParentLayer(parent);

                // Both current and default statuses are copied, so a later reset returns to the
                // old plane's defaults.
                newPlane.VisualStatusSet.Copy(target.VisualStatusSet);
                newPlane.VisualStatusSet.CopyDefault(target.VisualStatusSet);
                // The new plane is stored before the old one is disposed, so the key never refers
                // to a disposed plane.
                this[key] = newPlane;
                target.Dispose();
            }
        }

        /// <summary>
        /// ステータスを保存
        /// </summary>
        public void PushStatus()
        {
            // Replaces any earlier snapshot; only one level of push is kept.
            statusBuffer = new Dictionary<string, CommonVisualStatus>();

            foreach (var pair in objectList)
            {
                string key = pair.Key;
                CsEplPlane plane = pair.Value;

                CommonVisualStatus buf = new CommonVisualStatus();
                // A fresh copy is taken, so later changes to the plane do not alter the snapshot.
                buf.Copy(plane.VisualStatusSet.Now);

                statusBuffer[key] = buf;
            }
        }

        /// <summary>
        /// ステータスを戻す
        /// </summary>
        public void PopStatus()
        {
            // Without a prior PushStatus this does nothing.
            if (statusBuffer == null)
            {
                return;
            }

            foreach (var pair in objectList)
            {
                string key = pair.Key;
                CsEplPlane plane = pair.Value;

                // Planes added after the push have no snapshot and keep their current status.
                if (statusBuffer.TryGetValue(key, out CommonVisualStatus buf))
                {
                    var now = plane.VisualStatusSet.Now;
                    now.Copy(buf);
                    // Marks the restored status as changed so the next update applies it.
                    now.SetUpdate();
                }
            }

            // Dropping the snapshot makes a second PopStatus do nothing.
            statusBuffer = null;
        }


        /// <summary>
        /// EplPlaneManager の新しいインスタンスを初期化する
        /// </summary>
        public EplPlaneManager()
        {
            PlaneTypes = new Dictionary<LayerType, string>();
            PlaneTypes.Add(LayerType.EplPlane, "epl");
            PlaneTypes.Add(LayerType.EfkPlane, "efk");
        }

        /// <summary>
        /// セーブ要求
        /// </summary>
        /// <param name="saveBuffer"></param>
        public void OnSaveData(SaveBuffer saveBuffer)
        {
            foreach (var key in Keys)
            {
                SaveBuffer saveParam = new SaveBuffer();
                CsEplPlane plane = this[key];

                string type = PlaneTypes[plane.LayerType];

                saveParam.OnSaveDataProcess(plane, false);
                // Each plane gets its own serialized sub-buffer, for example key "epl 3" of an Efk
                // plane is stored under "epl 3:efk".
                saveBuffer[key + ":" + type] = saveParam.ToByteArray();
            }
        }

        /// <summary>
        /// ロード要求
        /// </summary>
        /// <param name="saveBuffer"></param>
        public bool OnLoadData(SaveBuffer saveBuffer)
        {
            bool result = true;

            foreach (var pair in saveBuffer.DataBuffer)
            {
                string[] strParams = pair.Key.Split(':', System.StringSplitOptions.None);
                // Keys without exactly one colon are skipped, for example "a:b:c" or "epl 3".
                if (strParams.Length == 2)
                {
                    string key = strParams[0];
                    string type = strParams[1];

                    // An unknown tag matches no entry, so FirstOrDefault gives the enum's default
                    // value.
                    LayerType layer = PlaneTypes.FirstOrDefault((entry) => entry.Value == type).Key;
                    // Makes the existing plane match the saved type before its data is read; keys
                    // the manager doesn't hold are left alone.
                    this.ChangePlane(key, layer);

                    var object2d = this[key];
                    if (object2d != null)
                    {
                        SaveBuffer saveParam = SaveBuffer.FromByteArray(pair.Value);
                        if (saveParam != null)
                        {
                            // One failed plane makes the overall result false, but the remaining
                            // entries are still loaded.
                            result &= saveParam.OnLoadDataProcess(object2d);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// デバッグ情報の取得
        /// </summary>
        /// <param name="saveBuffer"></param>
        /// <param name="text"></param>
        public void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            List<string> keys = new List<string>(saveBuffer.DataBuffer.Keys);
            keys.Sort();

            text.Add("[EfkPlaneManager]");

            // Lists entries in buffer order, and only for keys that the manager currently holds.
            foreach (var pair in saveBuffer.DataBuffer)
            {
                string[] strParams = pair.Key.Split(':', System.StringSplitOptions.None);
                if (strParams.Length == 2)
                {
                    string key = strParams[0];

                    var object2d = this[key];
                    if (object2d != null)
                    {
                        SaveBuffer saveParam = SaveBuffer.FromByteArray(pair.Value);
                        if (saveParam != null)
                        {
                            text.Add(pair.Key);
                            saveParam.OnDebugDataProcess(object2d, text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// セーブパック用オブジェクトのキー取得
        /// </summary>
        /// <returns></returns>
        public List<string> GetSavePackKeys()
        {
            // The manager has no save-pack keys of its own.
            return null;
        }

        /// <summary>
        /// 読み込み後の処理
        /// </summary>
        public bool OnAfterLoad()
        {
            return true;
        }
    }
}
