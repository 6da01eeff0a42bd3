/*
 * Keeps a priority-ordered registry of Lua event handlers across all tasks. Each LuaEvents
 * instance registers itself with the LuaEventManager singleton, and GetEvents takes at most one
 * handler per instance for a given name, skipping handlers owned by an inactive UI container, and
 * sorts them by descending Priority. CallEvents invokes them in that order and stops early once
 * the passed event's cancel flag is set, while StockEvent queues named events that StockCall fires
 * together later.
 */
using MoonSharp.Interpreter;
using DalraDor.UI;
using System.Collections.Generic;

namespace DalraDor.Script
{
    /// <summary>
    /// Luaのイベント。
    /// </summary>
    public class LuaEvent
    {
        /// <summary>
        /// 親となるイベント群。
        /// </summary>
        public readonly LuaEvents Parent;
        /// <summary>
        /// Luaの関数。
        /// </summary>
        public Closure Func { get; set; }
        /// <summary>
        /// 優先。
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="parent">親となるイベント群。</param>
        /// <param name="func">Luaの関数。</param>
        /// <param name="priority">優先。</param>
        public LuaEvent(LuaEvents parent, Closure func, int priority = 0)
        {
            Parent = parent;
            Func = func;
            Priority = priority;
        }
    }

    /// <summary>
    /// Luaのイベントを管理する。
    /// </summary>
    public class LuaEventManager : SingletonClass<LuaEventManager>
    {
        /// <summary>
        /// Every live LuaEvents instance; each contributes at most one handler per event name.
        /// </summary>
        private List<LuaEvents> EventsList = new List<LuaEvents>();
        /// <summary>
        /// Per event name, the number of LuaEvents instances that have a handler registered.
        /// </summary>
        private Dictionary<string, int> EventCounts = new Dictionary<string, int>();
        /// <summary>
        /// Events queued by StockEvent; StockCall fires them without removing them, so ClearStock
        /// is needed to empty the queue.
        /// </summary>
        private Dictionary<string, ILuaEvent> StockEvents = new Dictionary<string, ILuaEvent>();

        /// <summary>
        /// 初期化。
        /// </summary>
        protected override void _Initialize()
        {
        }

        public void Add(LuaEvents events)
        {
            EventsList.Add(events);
        }

        public void Remove(LuaEvents events)
        {
            EventsList.Remove(events);
            // Removing an instance also decrements the count of each event name it had registered.
            foreach (var e in events.Functions)
            {
                RemoveEvent(e.Key);
            }
        }

        internal void AddEvent(string name)
        {
            if (EventCounts.TryGetValue(name, out int count))
            {
                EventCounts[name] = count + 1;
                return;
            }
            EventCounts[name] = 1;
        }


        /// <summary>
        /// Names never added are ignored; a count that reaches zero stays in the dictionary with
        /// value 0.
        /// </summary>
        internal void RemoveEvent(string name)
        {
            if (EventCounts.TryGetValue(name, out int count))
            {
                EventCounts[name] = count - 1;
                return;
            }
        }
        public List<LuaEvent> GetEvents(string eventName)
        {
            List<LuaEvent> temp = new List<LuaEvent>();
            foreach (var task in EventsList)
            {
                var e = task[eventName];
                if (e != null && IsEnableEvent(e))
                {
                    temp.Add(e);
                }
            }

            // Descending order: priorities 0, 5 and 2 are called as 5, 2, 0. List.Sort is not
            // stable, so handlers with equal priority have no guaranteed order.
            temp.Sort((x, y) => y.Priority - x.Priority);
            return temp;
        }

        private bool IsEnableEvent(LuaEvent ev)
        {
            // Handlers owned by a UI container run only while that container is active; any other
            // owner is always enabled.
            if (ev.Parent.ParentTask.Owner is LuaContainerUI lui)
            {
                return lui.IsActive;
            }
            return true;
        }

        public void CallEvents(string eventName, ILuaEvent luaEvent)
        {
            var events = GetEvents(eventName);
            // The cancel flag is reset before dispatch, so a handler must set it during this call
            // to stop the remaining lower-priority handlers.
            if (luaEvent != null) luaEvent.cancel = false;
            foreach (var e in events)
            {
                if (luaEvent == null)
                    e.Parent.CallAction(eventName);
                else
                {
                    e.Parent.CallAction(eventName, luaEvent);
                    if (luaEvent.cancel) break;
                }
            }
        }

        public void ClearStock()
        {
            StockEvents.Clear();
        }
        public void StockEvent(string name, ILuaEvent ev = null)
        {
            // Dictionary.Add throws if the same name is stocked twice before ClearStock.
            StockEvents.Add(name, ev);
        }

        public void StockCall()
        {
            foreach (var pair in StockEvents)
            {
                var name = pair.Key;
                var ev = pair.Value;
                CallEvents(name,ev);
            }
        }

        public LuaButtonEvent CreateButtonEvent(int buttonID)
        {
            return new LuaButtonEvent() { buttonID = buttonID, cancel = false };
        }

    }
}
