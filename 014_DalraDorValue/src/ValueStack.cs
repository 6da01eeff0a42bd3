/*
 * Keeps a list of objects with a movable cursor, so it can serve as a stack or be stepped through
 * with Reset and MoveNext. Push and Pop keep the cursor on the last element. Insert, Replace and
 * Remove without an index act at the cursor and leave it where it is. Reads outside the list give
 * null rather than throwing, which is why T must be a class.
 */
using System;
using System.Collections.Generic;

namespace DalraDor.Value
{
    public class ValueStack<T> : IEnumerable<T> where T :
      class
    {
        /// 支持foreach语句中的枚举
        public IEnumerator<T> GetEnumerator()
        {
            return objects.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return objects.GetEnumerator();
        }
        List<T> objects = new List<T>();
        public int CurrentIndex { get; protected set; }
        public T Current
        {
            get
            {
                return (CurrentIndex < 0 || CurrentIndex >= objects.Count) ? null : objects[CurrentIndex];
            }
        }
        public T this[int index]
        {
            get
            {
                return (index < 0 || index >= objects.Count) ? null : objects[index];
            }
        }
        public int Count
        {
            get
            {
                return objects.Count;
            }
        }
        public void Clear()
        {
            // Clear leaves the cursor at 0, not -1, so Current is null until something is pushed.
            objects.Clear();
            CurrentIndex = 0;
        }
        public void Seek(int index)
        {
            CurrentIndex = index;
        }
        public void Reset()
        {
            CurrentIndex = -1;
        }
        public bool MoveNext()
        {
            if (++CurrentIndex >= objects.Count) { CurrentIndex = objects.Count; return false; }
            return true;
        }
        public T Get(int offset = 0)
        {
            // The offset is relative to the cursor, e.g. Get(-1) reads the element before it; a
            // position out of range gives null.
            return this[CurrentIndex + offset];
        }
        public void Push(T obj)
        {
            CurrentIndex = objects.Count;
            objects.Add(obj);
        }
        public T Pop()
        {
            // An empty list returns null; otherwise the cursor ends on the new last element, or at
            // -1 once the list is empty.
            if (objects.Count <= 0) return null;
            int index = objects.Count - 1;
            T obj = objects[index];
            objects.RemoveAt(index);
            CurrentIndex = index - 1;
            return obj;
        }
        public bool Insert(T obj)
        {
            return Insert(CurrentIndex, obj);
        }
        public bool Insert(int index, T obj)
        {
            // The index must name an existing element, so this cannot append at the end; the
            // object goes before that element, and Insert() at the cursor makes Current the new
            // object.
            if (index < 0 || index >= objects.Count) return false;
            objects.Insert(index, obj);
            return true;
        }
        public bool Replace(T obj)
        {
            return Replace(CurrentIndex, obj);
        }

        public bool Replace(int index, T obj)
        {
            if (index < 0 || index >= objects.Count) return false;
            objects[index] = obj;
            return true;
        }
        public bool Remove()
        {
            return Remove(CurrentIndex);
        }
        public bool Remove(int index)
        {
            // The cursor is not adjusted: removing index 1 of [a,b,c] with the cursor at 1 leaves
            // Current as c.
            if (index < 0 || index >= objects.Count) return false;
            objects.RemoveAt(index);
            return true;
        }
    }
}
