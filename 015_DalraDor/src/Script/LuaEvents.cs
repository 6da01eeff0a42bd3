/*
 * Holds one LuaTask's event handlers, one Lua closure per event name, and keeps LuaEventManager's
 * per-name counts in step as entries are added, replaced and removed. The constructor registers
 * the instance with the manager and Dispose unregisters it, so the instance receives events
 * between those two calls. CallAction and CallFunction run the stored closure through the task's
 * LuaInstance.
 */
using MoonSharp.Interpreter;
using System.Collections.Generic;

namespace DalraDor.Script
{
    /// <summary>
    /// Luaのイベント群。
    /// </summary>
    public class LuaEvents
    {
        /// <summary>
        /// 親となるLuaのタスク。
        /// </summary>
        public readonly LuaTask ParentTask;

        private readonly LuaEventManager Manager;
        private readonly LuaInstance Lua;

        /// <summary>
        /// 登録したイベントを取得する。
        /// </summary>
        /// <param name="name">対象の名前。</param>
        public LuaEvent this[string name] => Functions.TryGetValue(name, out var f) ? f : null;

        /// <summary>
        /// Event name to handler; internal so the manager can walk the names when the instance is
        /// removed.
        /// </summary>
        internal Dictionary<string, LuaEvent> Functions = new Dictionary<string, LuaEvent>();

        /// <summary>
        /// 内部で使用するイベント機能。
        /// </summary>
        /// <param name="parentTask">親となるLuaのタスク。</param>
        public LuaEvents(LuaTask parentTask)
        {
            ParentTask = parentTask;
            Lua = parentTask.Lua;
            Manager = LuaEventManager.Instance;
            // Registration happens in the constructor, so creating an instance is enough for
            // GetEvents to reach it.
            Manager.Add(this);
        }

        /// <summary>
        /// 通常は対応しない。
        /// </summary>
        public void Dispose()
        {
            // Until this runs, the manager keeps the instance and keeps calling its handlers.
            Manager.Remove(this);
        }


        /// <summary>
        /// 指定した名前の関数をイベントに追加。
        /// </summary>
        /// <param name="name">対象のイベント名</param>
        /// <param name="functionName">対象の関数</param>
        /// <param name="priority">優先。</param>
        /// <returns>処理の成否。</returns>
        public bool Add(string name, string functionName, int priority = 0)
        {
            // The name is looked up as a global, dotted paths such as "a.b" included; a missing or
            // non-function value returns false and changes nothing.
            var func = Lua.GetFunction(functionName);
            if (func != null)
            {
                Add(name, func.Function,priority);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 指定した名前のイベントにLuaの関数を設定する。
        /// </summary>
        /// <param name="name">設定したいイベント名。</param>
        /// <param name="func">設定したい関数。</param>
        /// <param name="priority">優先。</param>
        public void Add(string name, Closure func, int priority = 0)
        {
            if (func != null)
            {
                // The manager count grows only for a new name; replacing a handler keeps the count
                // and overwrites its priority.
                if (!Functions.ContainsKey(name))
                {
                    Manager.AddEvent(name);
                }
                Functions[name] = new LuaEvent(this, func, priority);
            }
            else
            {
                // A null closure removes the event instead.
                Remove(name);
            }
        }

        /// <summary>
        /// 指定した名前のイベントを削除する。
        /// </summary>
        /// <param name="name">削除したいイベント名。</param>
        /// <returns>処理の成否。</returns>
        public bool Remove(string name)
        {
            // The count is decremented only when the name exists, so removing an unknown name
            // returns false without touching the manager.
            if (Functions.ContainsKey(name))
            {
                Manager.RemoveEvent(name);
            }
            return Functions.Remove(name);
        }

        /// <summary>
        /// Lua関数を実行する。(action)
        /// </summary>
        /// <param name="name">登録しているイベント名。</param>
        /// <param name="args">Luaの引数。</param>
        public void CallAction(string name, params object[] args)
        {
            //dalrador側はキャッシュせず都度引いて取っているので再読み込み対応はいい感じ
            if (Functions.TryGetValue(name, out LuaEvent func))
                Lua.CallAction(func.Func, args);
        }

        /// <summary>
        /// Lua関数を実行する。(function)
        /// </summary>
        /// <typeparam name="T">返すデータタイプ。</typeparam>
        /// <param name="name">登録しているイベント名。</param>
        /// <param name="args">Luaの引数。</param>
        /// <returns>成功した場合は値達、失敗した場合はnull。</returns>
        public T CallFunction<T>(string name, params object[] args)
        {
            //dalrador側はキャッシュせず都度引いて取っているので再読み込み対応はいい感じ
            if (Functions.TryGetValue(name, out LuaEvent func))
                return Lua.CallFunction<T>(func.Func, args);
            // An unregistered name returns default(T) without calling Lua, the same value a failed
            // call or conversion gives.
            return default(T);
        }
    }
}
