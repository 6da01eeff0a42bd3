/*
 * Holds the Lua tasks of one category, scene, UI, flow or any other name, keyed by the lower-cased
 * task name without directory or extension. AddTask creates a task, loads its file, copies the
 * group's global variables into the new interpreter and, for the three known categories, starts
 * its start coroutine; RemoveTask calls the scene end function where it applies and releases the
 * task. Groups are obtained through LuaManager, and the OnCreateAction and OnLoadAction hooks let
 * callers adjust a task before loading and after it has started.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace DalraDor.Script
{
    /// <summary>
    /// シーンやフロー、UIなどの種類ごとに分類されたLuaのタスクの管理。
    /// </summary>
    public class LuaGroup : IEnumerable<KeyValuePair<string, LuaTask>>
    {
        /// <summary>シーン。</summary>
        public const string Scene = "Scene";
        /// <summary>UI。</summary>
        public const string UserInterface = "UI";
        /// <summary>フロー。</summary>
        public const string Flow = "Flow";
        /// <summary>分類の名前。</summary>
        private string GroupName;
        /// <summary>外部から使用する際に生成の切り上げに対して使用する可能性がある機能。</summary>
        public System.Action<LuaTask> OnCreateAction;
        /// <summary>外部から使用する際に生成に対して使用する可能性がある機能。</summary>
        public System.Action<LuaTask> OnLoadAction;

        /// <summary>
        /// 指定したグループ名のインスタンスを取得する。見つからなければ作成する。
        /// </summary>
        /// <param name="groupName">検索する名前。</param>
        /// <returns>見つかったグループ。または作成したグループ。</returns>
        public static LuaGroup GetInstance(string groupName)
        {
            // Both lookup and creation are done by LuaManager.AddGroup.
            return LuaManager.Instance.AddGroup(groupName);
        }

        /// <summary>
        /// 現在、このグループが持つLuaのタスクを取得する。
        /// </summary>
        /// <param name="name">取得したいLuaのタスク名。</param>
        /// <returns>あった場合はそのLuaタスク。なかった場合はnullを返す。</returns>
        public LuaTask this[string name]
        {
            get
            {
                // Names are normalized the same way as the keys in AddTask, so "Scripts/Title.LUA"
                // and "title" find the same task.
                name = System.IO.Path.GetFileNameWithoutExtension(name).ToLower();
                if (Tasks.TryGetValue(name, out var lt))
                    return lt;
                return null;
            }
        }

        /// <summary>
        /// このグループが持つLuaのタスク。
        /// </summary>
        private Dictionary<string, LuaTask> Tasks = new Dictionary<string, LuaTask>();

        /// <summary>
        /// Luaの共通変数。
        /// </summary>
        private Dictionary<string, object> GlobalVariables = new Dictionary<string, object>();

        /// <summary>
        /// The name decides which start and end functions CustomOnLoad and CustomOnRelease call.
        /// </summary>
        public LuaGroup(string name)
        {
            GroupName = name;
        }

        /// <summary>
        /// Luaの共通変数の登録。
        /// </summary>
        /// <param name="name">Luaの変数名。</param>
        /// <param name="variable">受け渡すC#変数。</param>
        public void AddGlobalVariable(string name, object variable)
        {
            // Stored for tasks added later; tasks already in the group do not receive it.
            GlobalVariables[name] = variable;
        }

        /// <summary>
        /// Luaの共通変数の登録。
        /// </summary>
        /// <param name="task">変数の登録先となるタスク。</param>
        private void AddGlobalVariables(LuaTask task)
        {
            LuaInstance lua = task.Lua;
            foreach (var pair in GlobalVariables)
            {
                // Each variable becomes a global in the task's own interpreter.
                lua.AddGlobalVariable(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// このグループに指定したLuaのタスクを追加する。
        /// </summary>
        /// <param name="name">指定するLuaのタスク名。</param>
        /// <param name="fileName">ファイル名。</param>
        public LuaTask AddTask(string name, string fileName)
        {
            LuaTask task = this[name];
            // Null is returned both for a duplicate name and for a load failure, so callers cannot
            // tell the two apart by the result.
            if (task != null) return null;//すでに存在

            //ファイルをまとめて、C#側からの記述用のハコもまとめて読み込んでしまう
            task = new LuaTask();
            // The create hook runs before Load, while the task has no script yet.
            CustomOnCreate(task);
            // A task that fails to load is not stored.
            if (!task.Load(fileName)) return null;
            // Globals are assigned after Load and before the start coroutine, so the start
            // function can see them.
            AddGlobalVariables(task);
            CustomOnLoad(task);
            // The key comes from name, while the script itself was loaded from fileName.
            Tasks[System.IO.Path.GetFileNameWithoutExtension(name).ToLower()] = task;
            return task;
        }

        /// <summary>
        /// このグループに指定したLuaのタスクを削除する。
        /// </summary>
        /// <param name="name">指定するLuaのタスク名。</param>
        public bool RemoveTask(string name)
        {
            LuaTask task = this[name];
            if (task == null) return false;
            // Scene tasks get their end function called before the task is released.
            CustomOnRelease(task);
            task.Release();
            Tasks.Remove(System.IO.Path.GetFileNameWithoutExtension(name).ToLower());
            return true;
        }

        /// <summary>
        /// このグループに登録しているタスクの一括破棄。
        /// </summary>
        public void RemoveTask()
        {
            // Keys are copied first because each RemoveTask call removes from Tasks while it is
            // being walked.
            var keys = Tasks.Keys.ToArray();
            foreach(var key in keys)
            {
                RemoveTask(key);
            }
        }

        private void CustomOnCreate(LuaTask task)
        {
            OnCreateAction?.Invoke(task);
        }

        private void CustomOnLoad(LuaTask task)
        {
            string function = null;
            switch (GroupName)
            {
                // Scene scripts use lower-case "start", the other two categories "Start"; any
                // other group name starts no coroutine but still runs OnLoadAction.
                case Scene: function = "start"; break;
                case UserInterface: function = "Start"; break;
                case Flow: function = "Start"; break;
            }
            if (!string.IsNullOrEmpty(function))
            {
                task.StartCoroutine(function);
            }
            OnLoadAction?.Invoke(task);
        }

        private void CustomOnRelease(LuaTask task)
        {
            switch (GroupName)
            {
                case Scene:
                    // Only scene tasks have an end callback.
                    task.CallAction("end");
                    break;
            }
        }


        //System.Collections.Generic.IEnumerator<T> を実装
        public IEnumerator<KeyValuePair<string, LuaTask>> GetEnumerator()
        {
            return Tasks.GetEnumerator();
        }


        //System.Collections.IEnumerator を実装 (明示実装にしてます)
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
