/*
 * Keeps CsGraphic objects under string keys made from a graphic type's name, a space and an
 * optional index. When a key is replaced, the old graphic's status moves to the new one and the
 * old graphic is disposed. PushStatus and PopStatus take and restore a single snapshot of every
 * graphic's current visual status. For saving, each graphic is serialized into its own nested
 * SaveBuffer stored under its key, and loading and debug dumps read those nested buffers back by
 * the same keys.
 */
using System;
using System.Collections.Generic;
using DalraDor;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor
{
    public class GraphicManager : KeyManager<GraphicManager, CsGraphic>, ISaveData
    {
        Dictionary<string, CommonVisualStatus> statusBuffer;
        
        /// <summary>
        /// Takes the key being overwritten and the incoming graphic. Storing the same instance
        /// again does nothing. Otherwise the new graphic copies the old one's status before the old
        /// one is disposed, so the status is read while the old graphic is still intact.
        /// </summary>
        public override void BeforeOverWrite(string key, CsGraphic newGraphic)
        {
            var oldGraphic = this[key];
            if (oldGraphic == newGraphic)
            {
                return;
            }
            if (oldGraphic != null)
            {
                newGraphic.CopyStatus(oldGraphic);
                oldGraphic.Dispose();
            }
        }

        #region Utilitly

        public string GetKeyString(GraphicType type, int index = -1)
        {
            // A negative index means no index, which yields the bare type prefix with its trailing
            // space.
            var str = index < 0 ? null : index.ToString();
            return GetKeyString(type, str);
        }
        
        public string GetKeyString(GraphicType type, string key)
        {
            if (key == null)
            {
                // The trailing space is kept even without an index, so this string is the common
                // prefix of every key of that type.
                return GraphicTypeExtend.NameString(type) + " ";
            }
            return GraphicTypeExtend.NameString(type) + " " + key;
        }
        
        public IReadOnlyList<string> GetTypeKeys(GraphicType type)
        {
            var list = new List<string>();

            // Matches on the type name plus its trailing space, so a type whose name is the prefix
            // of another type's name does not pick up that type's keys.
            var name = GetKeyString(type);
            var len = name.Length;
            foreach (var keyname in Keys)
            {
                if (string.Compare(keyname, 0, name, 0, len) == 0)
                    list.Add(keyname);
            }

            return list;
        }

        #endregion

        public void PushStatus()
        {
            // Holds only one snapshot: calling this again replaces the previous one. Each status
            // is copied, so later changes to the graphics do not alter it.
            statusBuffer = new Dictionary<string, CommonVisualStatus>();
            foreach (var item in objectList)
            {
                var key = item.Key;
                var cg = item.Value;

                var status = new CommonVisualStatus();
                status.Copy(cg.VisualStatusSet.Now);

                statusBuffer[key] = status;
            }
        }

        public void PopStatus()
        {
            if (statusBuffer == null) return;

            // Only graphics present in the snapshot are restored. Graphics added since PushStatus
            // keep their current status, and SetUpdate marks each restored status as changed.
            foreach (var item in objectList)
            {
                var key = item.Key;
                var cg = item.Value;

                CommonVisualStatus status;
                if (statusBuffer.TryGetValue(key, out status))
                {
                    var s = cg.VisualStatusSet.Now;
                    s.Copy(status);
                    s.SetUpdate();
                }
            }

            // The snapshot is consumed, so a second PopStatus without a new PushStatus does
            // nothing.
            statusBuffer = null;
        }

        public void OnSaveData(SaveBuffer saveBuffer)
        {
            foreach (var key in Keys)
            {
                if (saveBuffer.isDebug)
                {
                    saveBuffer.AddError("[" + key + "]");
                }
                
                // Each graphic is written into its own buffer, which is stored as bytes under the
                // graphic's key. In debug mode its errors are appended indented below a "[key]"
                // label.
                var saveBuffer2 = new SaveBuffer();
                saveBuffer2.OnSaveDataProcess(this[key]);
                
                saveBuffer[key] = saveBuffer2.ToByteArray();

                if (saveBuffer.isDebug && saveBuffer2.IsError)
                {
                    saveBuffer.AddErrorWithIndent(saveBuffer2.Errors);
                }
            }
        }

        public bool OnLoadData(SaveBuffer saveBuffer)
        {
            bool result = true;

            foreach (var key in Keys)
            {
                saveBuffer.DebugKey(key);
                
                // Only keys currently in the manager are loaded. A key with no readable nested
                // buffer is skipped without affecting the result, while any graphic that fails to
                // load makes the whole result false.
                var s = SaveBuffer.FromByteArray(saveBuffer[key]);
                if (s != null)
                {
                    var cs = this[key];
                    cs.GetSavePackKeys();
                    result &= s.OnLoadDataProcess(cs);
                    saveBuffer.DebugError(s);
                }
            }

            return result;
        }

        public void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            // Keys are sorted so the debug dump comes out in a stable order.
            var keys = new List<string>(Keys);
            keys.Sort();
            
            text.Add("[GraphicManager]");
            
            foreach (var key in keys)
            {
                var saveBuffer2 = SaveBuffer.FromByteArray(saveBuffer[key]);
                if (saveBuffer2 != null)
                {
                    text.Add(key + ":");
                    saveBuffer2.OnDebugDataProcess(this[key], text);
                }
            }
        }

        public List<string> GetSavePackKeys()
        {
            return null;
        }
        
        public bool OnAfterLoad()
        {
            return true;
        }
    }
}
