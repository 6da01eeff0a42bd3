/*
 * Keeps a first-in, first-out queue of arbitrary objects that producers add to and consumers drain
 * through callbacks. Add raises AddQueueEvent only after the items are enqueued, so a handler can
 * pull them at once. Removal goes through TryDequeue under SyncRoot, which the predicate form of
 * Call holds for its whole loop; Add and TryPeek take no lock.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DalraDor.TaskUtility
{
    using System;

    public class BridgeBuffer
    {
        /// <summary>
        /// 这只是一个queueObject的存储容器，并没有什么特殊的意义，
        /// 你可以将它看做为一个队列，用来临时存储一些信息数据，
        /// 然后可以根据队列队列提取相应地处理方法。
        /// 
        /// 所有Peek操作都是线程安全的。
        /// 所有Dequeue操作都是线程安全的。
        /// </summary>
        
        public int Count => this.Queue.Count;

        /// <summary>
        /// ConcurrentQueue is thread-safe by itself, so Enqueue and TryPeek need no extra lock.
        /// </summary>
        private readonly ConcurrentQueue<object> Queue = new ConcurrentQueue<object>(); //创建一个队列。
        /// <summary>
        /// Serializes removals: TryDequeue takes it per item, and the predicate form of Call holds
        /// it for the whole loop.
        /// </summary>
        private readonly object SyncRoot = new object();

        public delegate void AddQueueEventHandler(object sender, AddQueueEventArgs e); //添加队列事件代理
        public event AddQueueEventHandler AddQueueEvent; //添加队列事件

        /// <summary>
        /// 添加一引用对象。
        /// </summary>
        /// <param name="bridge">引用对象。</param>
        public void Add(object bridge)
        {
            this.Queue.Enqueue(bridge);
            // Handlers run synchronously on the adding thread before Add returns.
            this.AddQueueEvent?.Invoke(this, new AddQueueEventArgs(bridge));
            return;
        }

        /// <summary>
        /// 添加一引用对象集合。
        /// </summary>
        /// <param name="bridges">引用对象集合。</param>
        public void Add(ICollection<object> bridges)
        {
            foreach (var b in bridges)
            {
                this.Queue.Enqueue(b);
            }

            // One event for the whole batch, raised after every item is enqueued.
            this.AddQueueEvent?.Invoke(this, new AddQueueEventArgs(bridges));
            return;
        }

        /// <summary>
        /// 提取完所有缓冲区数据。
        /// </summary>
        /// <param name="callFunction"></param>
        public void Call(Action<object> callFunction)
        {
            while (true)
            {
                // Each item is removed under the lock one at a time and the callback runs outside
                // it, so other threads may take items between iterations; the loop stops once the
                // queue is empty.
                if (!this.TryDequeue(out var bridge)) break;
                callFunction(bridge);
            }
            return;
        }
        
        /// <summary>
        /// 从缓冲区提取并运行数据，返回运行结果
        /// true 则继续提取
        /// false 则终止
        /// </summary>
        /// <param name="callFunction"></param>
        public void Call(Func<object, bool> callFunction)
        {
            // Held across every callback, so TryDequeue calls from other threads wait until this
            // loop ends.
            lock (this.SyncRoot)
            while (true)
            {
                // The head is only peeked first; for items A, B with a callback returning true for
                // A and false for B, A is removed and B stays at the head.
                if (!this.Queue.TryPeek(out var bridge)) break;
                if (!callFunction(bridge)) break;
                this.Queue.TryDequeue(out bridge);
            }
            return;
        }
    
        /// <summary>
        /// 尝试移除并返回列表开头的操作的bridge.
        /// 线程安全的操作。
        /// </summary>
        /// <param name="bridge"></param>
        /// <returns></returns>
        public bool TryDequeue(out object bridge)
        {
            lock (this.SyncRoot) return this.Queue.TryDequeue(out bridge);
        }
        
        /// <summary>
        /// 试图返回位于开头的对象但不将其移除。
        /// </summary>
        /// <param name="bridge"></param>
        /// <returns></returns>
        public bool TryPeek(out object bridge)
        {
            return this.Queue.TryPeek(out bridge);
        }
        
        /// <summary>
        /// 返回execute。
        /// 必须转换类型。
        /// </summary>
        /// <returns></returns>
        public object Dequeue()
        {
            // An empty queue yields null.
            if (!this.TryDequeue(out var bridge)) return null;
            return bridge;
        }

        /// <summary>
        /// 返回当前队列中的一个bridge。
        /// 但是并不会移除该对象。
        /// 必须转换类型。
        /// </summary>
        /// <returns></returns>
        public object Peek()
        {
            if(!this.TryPeek(out var bridge)) return null;
            return bridge;
        }

        /// <summary>
        /// 清除所有数据
        /// </summary>
        public void Clear()
        {
            while (this.TryDequeue(out var bridge)) ;
        }

    }
}
