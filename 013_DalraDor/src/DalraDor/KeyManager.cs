/*
 * Gives a derived manager type one shared instance, created lazily, plus a registry of objects
 * keyed by string. Add and the indexer setter both store the object and then call UpdateKeyName
 * with its key; the setter first calls the overridable BeforeOverWrite hook. The indexer returns
 * null for a null or missing key. Remove(obj) and FindKey scan the values and compare by
 * reference.
 */
using System;
using System.Collections.Generic;

namespace DalraDor
{
    public class KeyManager<TClassName, TObjectType>
        where TClassName : class, new()
        where TObjectType : class, IKeyName, new()
    {
        static Object syncObj = new Object();
        static volatile TClassName instance = null;
        /// <summary>
        /// TClassName is created through its public parameterless constructor, as the new()
        /// constraint requires.
        /// </summary>
        public static TClassName Instance
        {
            get
            {
                // Once the instance exists, this outer check skips the lock. The volatile field
                // makes the stored reference visible to other threads.
                if (instance == null)
                {
                    lock (syncObj)
                    {
                        // The null check is repeated inside the lock, so concurrent first
                        // access constructs only one instance.
                        if (instance == null)
                            instance = new TClassName();
                    }
                }
                return instance;
            }
        }

        protected Dictionary<string, TObjectType> objectList = new Dictionary<string, TObjectType>();

        protected KeyManager()
        {
        } 

        public Dictionary<string, TObjectType>.KeyCollection Keys
        {
            get
            {
                return objectList.Keys;
            }
        }

        public Dictionary<string, TObjectType>.ValueCollection Values
        {
            get
            {
                return objectList.Values;
            }
        }

        public TObjectType this[string key]
        {
            get
            {
                // A null key returns null instead of throwing, and a missing key leaves data at
                // its default of null.
                if (objectList == null || key == null)return null;

                TObjectType data;
                objectList.TryGetValue(key, out data);

                return data;
            }

            // 同じ名前のやつがいるならそっちを上書き
            set
            {
                // The hook runs before the entry is replaced, so an override can still read the
                // old object from objectList.
                BeforeOverWrite(key, value);

                objectList[key] = value;
                // The key is passed to the object only after the object is stored, in the same
                // order as Add.
                value.UpdateKeyName(key);
            }
        }

        public virtual void BeforeOverWrite(string key, TObjectType value)
        {
        }

        /// <summary>
        /// 登録されているか
        /// </summary>
        public bool ContainsKey(string key)
        {
            return objectList.ContainsKey(key);
        }

        /// <summary>
        /// オブジェクトを登録
        /// </summary>
        public bool Add(string key, TObjectType obj = null)
        {
            // Returns false for a null or empty key, and for a key that is already registered; the
            // existing entry is kept, unlike the indexer, which overwrites it.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            // すでにいる時は登録しない
            if (objectList.ContainsKey(key))
            {
                return false;
            }

            // 空のオブジェクトを作成
            if (obj == null)
            {
                // The new() constraint on TObjectType lets a blank object be created when the
                // caller passes none.
                obj = new TObjectType();
            }

            objectList[key] = obj;
            obj.UpdateKeyName(key);
            return true;
        }

        /// <summary>
        /// オブジェクトを登録解除
        /// </summary>
        public bool Remove(string key)
        {
            return objectList.Remove(key);
        }

        /// <summary>
        /// オブジェクトを登録解除
        /// </summary>
        public bool Remove(TObjectType obj)
        {
            foreach (var kvp in objectList)
            {
                if (kvp.Value == obj)
                {
                    // Returning straight after Remove stops enumerating the dictionary it has just
                    // changed, so only the first matching entry is removed.
                    objectList.Remove(kvp.Key);
                    return true;
                }
            }

            return false;
        }

        public string FindKey(TObjectType obj)
        {
            // Linear scan by reference equality that returns the first matching key, or null when
            // the object is not stored.
            foreach (var kvp in objectList)
            {
                if (kvp.Value == obj)
                {
                    return kvp.Key;
                }
            }

            return null;
        }
    }
}
