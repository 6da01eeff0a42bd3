/*
 * Keeps emote planes by string key and handles save data for all of them. Plain keys read "mpl N"
 * and face keys read "fmpl N", and GetTypeKeys filters by those prefixes. PushStatus and PopStatus
 * snapshot and restore each plane's current visual status. Saving writes each plane's own
 * SaveBuffer as bytes under "key:suffix". Loading splits such keys, makes sure the plane has the
 * matching layer type, and lets that plane read its buffer. The link and clip methods reach the
 * shared EmoteManager through each plane's bank.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DalraDor.File;
using DalraDor.Emote;

namespace DalraDor
{
    public class EmotePlaneManager :
        KeyManager<EmotePlaneManager, CsEmotePlane>,
        ISaveData
    {
        /// <summary>
        /// Null except between PushStatus and PopStatus.
        /// </summary>
        private Dictionary<string, global::DalraDor.Status.CommonVisualStatus> statusBuffer;

        /// <summary>
        /// When a key gets a different plane, the new one takes over the old one's status and the
        /// old one is disposed. Storing the same instance again returns early so the stored plane
        /// is not disposed.
        /// </summary>
        public override void BeforeOverWrite(string key, CsEmotePlane newPlane)
        {
            var prevPlane = this[key];
            if (ReferenceEquals(newPlane, prevPlane))
            {
                return;
            }

            if (prevPlane != null)
            {
                newPlane.CopyStatus(prevPlane);
                prevPlane.Dispose();
            }
        }

        /// <summary>
        /// Layer type to save-key suffix. OnSaveData looks up each plane's type here, and
        /// OnLoadData reverses the lookup.
        /// </summary>
        private Dictionary<LayerType, string> PlaneTypes = new Dictionary<LayerType, string>
        { {LayerType.EmotePlane, "mpl"} };

        /// <summary>
        /// Index 3 gives "mpl 3", or "fmpl 3" for a face key. A negative index gives "mpl " with a
        /// trailing space and no number.
        /// </summary>
        public string GetKeyString(int index, bool face = false)
        {
            if (index < 0)
            {
                return "mpl ";
            }
            if (!face)
            {
                return string.Format("mpl {0}", index);
            }
            else
            {
                return string.Format("fmpl {0}", index);
            }
        }

        public void Invalidate()
        {
        }

        /// <summary>
        /// A key "fmpl 1" is not listed for the plain prefix, because it starts with "f" rather
        /// than "mpl".
        /// </summary>
        public IReadOnlyList<string> GetTypeKeys(bool face = false)
        {
            var list = new List<string>();
            string plane = face ? "fmpl" : "mpl";

            foreach (var key in this.Keys)
            {
                if (key.StartsWith(plane))
                {
                    list.Add(key);
                }
            }
            return list;
        }

        #region Plane Status
        /// <summary>
        /// Copies each plane's current status into new objects, so later changes leave the snapshot
        /// alone. Any earlier snapshot is replaced.
        /// </summary>
        public void PushStatus()
        {
            statusBuffer = new Dictionary<string, global::DalraDor.Status.CommonVisualStatus>();
            foreach (var pair in this.objectList)
            {
                var key = pair.Key;
                var plane = pair.Value;
                var buff = new global::DalraDor.Status.CommonVisualStatus();
                buff.Copy(plane.VisualStatusSet.Now);
                statusBuffer[key] = buff;
            }
        }
        /// <summary>
        /// Restores only keys present both now and in the snapshot. Planes added after PushStatus
        /// are left as they are. SetUpdate flags each restored status for reapplying, and dropping
        /// the snapshot makes a second PopStatus do nothing.
        /// </summary>
        public void PopStatus()
        {
            if (statusBuffer == null)
            {
                return;
            }

            foreach (var pair in this.objectList)
            {
                var key = pair.Key;
                var plane = pair.Value;
                if (statusBuffer.TryGetValue(key, out var buff))
                {
                    var status = plane.VisualStatusSet.Now;
                    status.Copy(buff);
                    status.SetUpdate();
                }
            }
            statusBuffer = null;
        }
        #endregion

        /// <summary>
        /// Does nothing when the key is missing or the plane already has the type. Otherwise it
        /// builds a fresh plane under the same parent, copies both the current and default visual
        /// status, stores it under the key and disposes the old one.
        /// </summary>
        private void ChangePlane(string key, LayerType type)
        {
            var prev = this[key];
            if (prev == null) return;
            if (prev.LayerType == type) return;

            if (prev.VisualStatusSet is global::DalraDor.Status.PlaneVisualStatusSet)
            {
                var newPlane = new CsEmotePlane();
                newPlane.SetParentLayer(prev?.ParentLayer);
                newPlane.VisualStatusSet.Copy(prev.VisualStatusSet);
                newPlane.VisualStatusSet.CopyDefault(prev.VisualStatusSet);
                this[key] = newPlane;

                prev.Dispose();
            }
        }

        #region ImgPlane
        /// <summary>
        /// Links the animation of the src plane's bank to the dst plane's bank. Nothing happens
        /// unless both keys have planes. PlayLinkAnimation and SetClipRect also skip missing keys.
        /// </summary>
        public void LinkAnimation(string src, string dst) {
            EmoteManager emoteManager = SingletonClass<GlobalData>.Instance.emoteManager;
            var srcPlane = this[src];
            var dstPlane = this[dst];
            if (srcPlane != null && dstPlane != null)
            {
                emoteManager.LinkAnimation(srcPlane.emoteBank, dstPlane.emoteBank);
            }
        }

        public void PlayLinkAnimation(string key, bool play)
        {
            EmoteManager emoteManager = SingletonClass<GlobalData>.Instance.emoteManager;
            var plane = this[key];
            if (plane != null)
            {
                emoteManager.PlayLinkAnimation(plane.emoteBank, play);
            }
        }

        public void SetClipRect(string key, UnityEngine.Rect clipArea)
        {
            EmoteManager emoteManager = SingletonClass<GlobalData>.Instance.emoteManager;
            var plane = this[key];
            if (plane != null)
            {
                emoteManager.SetClipRect(plane.emoteBank, clipArea);
            }
        }
        #endregion

        #region Save Methods

        /// <summary>
        /// Each plane is saved as its own byte array, for example under "mpl 2:mpl".
        /// </summary>
        public void OnSaveData(SaveBuffer saveBuffer)
        {
            foreach (var key in this.Keys)
            {
                var planeBuffer = new SaveBuffer();
                var plane = this[key];
                var layerType = PlaneTypes[plane.LayerType];
                planeBuffer.OnSaveDataProcess(plane, false);
                saveBuffer[key + ":" + layerType] = planeBuffer.ToByteArray();
            }
        }

        /// <summary>
        /// Entries without exactly one ':' are skipped, and so are keys with no plane already
        /// registered. The result is ANDed, so a single plane that fails to load makes it false.
        /// </summary>
        public bool OnLoadData(SaveBuffer saveBuffer)
        {
            var result = true;
            foreach (var kvp in saveBuffer.DataBuffer)
            {
                string type;
                var splitKey = kvp.Key.Split(':');
                if (splitKey.Length == 2)
                {
                    var key = splitKey[0];
                    type = splitKey[1];
                    // An unknown suffix matches no pair, so FirstOrDefault returns the default
                    // pair and its Key is default(LayerType).
                    var typeId = PlaneTypes.FirstOrDefault(pair => pair.Value == type).Key;
                    ChangePlane(key, typeId);

                    var plane = this[key];
                    if (plane != null)
                    {
                        var planeData = SaveBuffer.FromByteArray(kvp.Value);
                        if (planeData != null)
                        {
                            result &= planeData.OnLoadDataProcess(plane);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes a header, then each saved key that still has a plane, followed by that plane's
        /// own debug text.
        /// </summary>
        public void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            var keys = new List<string>(saveBuffer.DataBuffer.Keys);
            keys.Sort();

            text.Add("[EmotePlaneManager]");
            foreach (var kvp in saveBuffer.DataBuffer)
            {
                var splitKey = kvp.Key.Split(':');
                if (splitKey.Length == 2)
                {
                    var key = splitKey[0];
                    var plane = this[key];
                    if (plane != null)
                    {
                        var planeData = SaveBuffer.FromByteArray(kvp.Value);
                        if (planeData != null)
                        {
                            text.Add(kvp.Key);
                            planeData.OnDebugDataProcess(plane, text);
                        }
                    }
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

        /// <summary>
        /// Lists each plane's variables as its key line, one tab-indented "name : value" line per
        /// variable and a blank line. A plane with a single variable x of 0.5 gives "mpl 0\n\tx :
        /// 0.5\n\n". Planes with no component are skipped.
        /// </summary>
        public string GetCurrentVariableList()
        {
            string result = "";

            foreach(var pair in this.objectList){
                var key = pair.Key;
                var plane = pair.Value;

                if (plane != null)
                {
                    var vals = plane.GetCurrentVariables();
                    if (vals != null)
                    {
                        result += key;
                        result += "\n";
                        foreach(var valPair in vals){
                            result += string.Format("\t{0} : {1}\n", valPair.Key, valPair.Value);
                        }
                        result += "\n";
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
