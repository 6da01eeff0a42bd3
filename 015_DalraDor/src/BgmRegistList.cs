/*
 * Holds a serialized list of BGM entries. After Unity deserializes it, the list is turned into a
 * lookup keyed by the lowercased file name with its extension removed. Search matches
 * case-insensitively and returns null before deserialization or when no entry matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DalraDor
{

    [Serializable]
    public class BgmRegistList : ISerializationCallbackReceiver
    {
        [Serializable]
        public class BgmInfo
        {
            [SerializeField] public int flag = 0;
            public string file = "";
        }

        [SerializeField] public List<BgmInfo> bgmList = null;

        [NonSerialized] public Dictionary<string, BgmInfo> bgmListMap = null;

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            this.bgmListMap = new Dictionary<string, BgmInfo>();
            foreach (var info in this.bgmList)
            {
                // The extension is removed from the stored entry as well, so "Title.ogg" is kept
                // as "Title" under the key "title". Two files differing only in extension or case
                // give the same key, and Dictionary.Add throws on the second.
                info.file = Path.ChangeExtension(info.file, null);
                this.bgmListMap.Add(info.file.ToLower(), info);
            }
        }
        
        public BgmInfo Search(string name)
        {
            if (this.bgmListMap == null)
            {
                return null;
            }

            string key = name.ToLower();
            if (!this.bgmListMap.ContainsKey(key))
            {
                return null;
            }

            return this.bgmListMap[key];
        }
    }

}
