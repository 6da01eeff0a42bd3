/*
 * Assigns IDs to Lua-facing wrapper objects and keeps them in a dictionary by ID. Subclasses
 * choose a base from BaseNumber, and CreateObject takes an ID, stores the wrapper and initializes
 * it with the manager, the ID and the underlying object. Disposing a wrapper calls back into
 * ReleaseID, which removes it and queues its ID for reuse; Clear disposes everything and restarts
 * numbering at the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalraDor.Script
{
    /// <summary>
    /// Luaのオブジェクトを管理するマネージャー。
    /// </summary>
    /// <typeparam name="T">管理するクラスのオブジェクト。</typeparam>
    public class LuaManagerBase<T> : IDisposable where T : class, new()
    {
        /// <summary>
        /// 基準となるIDの列挙型です。
        /// </summary>
        public enum BaseNumber
        {
            /// <summary>一枚絵</summary>
            Image = 0x10000,
            /// <summary>画像情報</summary>
            Graphic = 0x20000,
            /// <summary>メッシュの階層管理</summary>
            Layer = 0x30000,
        }

        /// <summary>起点となるID</summary>
        private int BaseID = 0;
        /// <summary>最大数</summary>
        private int LimitID = 0x1000;
        /// <summary>生成した数</summary>
        private int CountID = 0;
        /// <summary>解放済みIDのリスト</summary>
        private LinkedList<int> FreeIDs = new LinkedList<int>();

        /// <summary>
        /// 管理している<see cref="LuaObjectBase{T}"/>の辞書。
        /// </summary>
        protected Dictionary<int, LuaObjectBase<T>> objects = new Dictionary<int, LuaObjectBase<T>>();

        /// <summary>
        /// 管理しているLuaObjectを取得する。
        /// </summary>
        /// <param name="id">対象のID。</param>
        public LuaObjectBase<T> this[int id]
        {
            get
            {
                // Unknown IDs return null.
                if (objects.TryGetValue(id, out var obj)) { return obj; }
                return null;
            }
        }

        /// <summary>
        /// IDの基準値を指定する。
        /// </summary>
        /// <param name="baseID">IDの基準</param>
        protected void SetBaseID(BaseNumber baseID)
        {
            // Must run before the first CreateID, or IDs start at 0.
            BaseID = (int)baseID;
        }

        /// <summary>
        /// 作成した全てのオブジェクトを解放する。
        /// </summary>
        public virtual void Clear()
        {
            // Keys are copied because each Dispose calls back into ReleaseID, which removes from
            // objects.
            foreach(var id in objects.Keys.ToArray())
            {
                this[id].Dispose();
            }
            // After everything is freed, numbering restarts at the base and the free list is
            // emptied.
            CountID = 0;
            objects.Clear();
            FreeIDs.Clear();
        }

        /// <summary>
        /// オブジェクトのリソースを手動で破棄。
        /// </summary>
        public virtual void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// 作成したオブジェクトを削除してIDを解放する。
        /// </summary>
        /// <param name="id">対象のID。</param>
        /// <returns>処理の成否。</returns>
        public virtual bool ReleaseID(int id)
        {
            if (objects.TryGetValue(id, out var obj))
            {
                // The wrapper is only removed, not disposed; a valid ID is queued for reuse.
                objects.Remove(id);
                _ReleaseID(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 指定したオブジェクトを作成してIDを取得する。
        /// </summary>
        /// <param name="obj">作成するオブジェクト</param>
        /// <param name="pyObj">実体用のオブジェクト</param>
        /// <returns>ID</returns>
        protected virtual int CreateObject(LuaObjectBase<T> pyObj, T obj)
        {
            if (pyObj != null)
            {
                // Stored before Initialize, so OnUpdateObject overrides can already find the
                // object through the manager.
                var id = CreateID();
                if (id >= 0)
                {
                    objects[id] = pyObj;
                    pyObj.Initialize(this, id, obj);
                    return id;
                }
            }
            return -1;
        }

        /// <summary>
        /// 新規のIDを取得。
        /// </summary>
        protected int CreateID()
        {
            // Fresh IDs are handed out in order until LimitID of them are used; with base 0x10000
            // they run from 0x10000 to 0x10FFF, and only then are freed IDs reused, oldest first.
            if (CountID < LimitID)
            {
                return BaseID + CountID++;
            }
            if (FreeIDs.Count > 0)
            {
                var id = FreeIDs.First.Value;
                FreeIDs.RemoveFirst();
                return id;
            }
            // -1 when all 0x1000 IDs are in use; CreateObject then returns -1 without storing the
            // wrapper.
            return -1;
        }

        /// <summary>
        /// IDの解放。
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>IDが適正な場合true。</returns>
        protected bool _ReleaseID(int id)
        {
            if (!IsValidID(id)) return false;
            FreeIDs.AddLast(id);
            return true;
        }

        /// <summary>
        /// 適正なIDか
        /// </summary>
        /// <param name="id">対象のID</param>
        protected bool IsValidID(int id)
        {
            // Example: with base 0x20000, ID 0x20010 is offset 0x10 and valid, while 0x21000 is
            // offset 0x1000 and rejected.
            id -= BaseID;
            if (id >= 0 && id < LimitID) return true;
            return false;
        }
    }
}
