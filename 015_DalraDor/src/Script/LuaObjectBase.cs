/*
 * Base for wrappers that expose one underlying object to Lua together with the manager and ID it
 * was registered under. The manager calls Initialize after assigning an ID, and Initialize then
 * invokes the OnUpdateObject hook; releasing through Dispose, release or ReleaseObject returns the
 * ID to the manager and drops both references.
 */
using System;


namespace DalraDor.Script
{
    /// <summary>
    /// Luaで扱うリソースのベースとなるクラス。
    /// </summary>
    /// <typeparam name="T">元となるオブジェクトタイプ</typeparam>
    public class LuaObjectBase<T> : IDisposable where T : class, new()
    {
        /// <summary>このオブジェクトのインスタンス</summary>
        public T LuaObject { get; private set; }
        /// <summary>このオブジェクトを管理しているマネージャー</summary>
        protected LuaManagerBase<T> Manager { get; private set; }
        /// <summary>このオブジェクトのインスタンスのID</summary>
        protected int ID { get; private set; }
        /// <summary>このオブジェクトの有無</summary>
        protected bool IsEnable { get => LuaObject != null; }
        /// <summary>変更の不可</summary>
        protected bool IsStatic { get; private set; }

        /// <summary>
        /// オブジェクトのリソースを手動で破棄。
        /// </summary>
        public virtual void Dispose()
        {
            ReleaseObject();
        }

        /// <summary>
        /// このオブジェクトを解放する。
        /// </summary>
        public virtual void ReleaseObject()
        {
            // The ID is returned only while an object is held, so a second release leaves the
            // manager alone.
            if (LuaObject != null)
            {
                Manager?.ReleaseID(ID);
                ID = 0;
            }
            LuaObject = null;
            Manager = null;
        }

        /// <summary>
        /// オブジェクトをセットして更新する。
        /// </summary>
        /// <param name="obj">インスタンスに用いるオブジェクト。</param>
        protected virtual void OnUpdateObject(T obj)
        {
        }

        /// <summary>
        /// このオブジェクトを初期化する。
        /// </summary>
        /// <param name="manager">管理するマネージャー。</param>
        /// <param name="id">IDの情報。</param>
        /// <param name="obj">インスタンス化したオブジェクト。</param>
        public void Initialize(LuaManagerBase<T> manager, int id, T obj)
        {
            LuaObject = obj;
            Manager = manager;
            ID = id;
            // The hook runs after all three fields are set, so overrides can use LuaObject and ID.
            OnUpdateObject(obj);
        }

        /// <summary>
        /// 初期化後の操作による解放を無効にする。
        /// </summary>
        public void SetStatic()
        {
            // Ignored while an object is held, so it has to be called before Initialize to take
            // effect.
            if (LuaObject != null) return;
            IsStatic = true;
        }

        /// <summary>
        /// [Lua] クラス名を返す。
        /// </summary>
        /// <returns>クラス名文字列</returns>
        public virtual string type()
        {
            return "LuaObjectBase";
        }
        /// <summary>
        /// クラスのIDを返す。
        /// </summary>
        /// <returns>クラスのID</returns>
        public int id() { return ID; }

        /// <summary>
        /// [Lua] オブジェクトの解放。
        /// </summary>
        public virtual void release() { ReleaseObject(); }
    }

}
