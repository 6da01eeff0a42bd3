/*
 * Allocates IDs and keeps the registry for script objects of one kind. Each manager sets a base
 * value from BaseNumber and hands out up to 4096 IDs above it. CreateObject registers a wrapper
 * under a new ID and then initializes it. Wrappers give their ID back through ReleaseID when
 * released, which puts it on a free list for reuse.
 */
using System.Linq;
using System.Collections.Generic;

namespace DalraDor.Script
{
    public class PyManagerBase<T> : System.IDisposable where T : class, new()
    {
        public enum BaseNumber : int
        {
            Image = 0x10000,
            Graphic = 0x20000,
            Layer = 0x30000
        }

        private int BaseID = 0;

        private int CountID = 0;

        /// <summary>
        /// IDs per manager, 0x1000 = 4096, so a manager on the Graphic base issues 0x20000 through
        /// 0x20FFF.
        /// </summary>
        private int LimitID = 0x1000;

        private LinkedList<int> FreeIDs = new LinkedList<int>();

        protected Dictionary<int, PyObjectBase<T>> objects = new Dictionary<int, PyObjectBase<T>>();

        protected void SetBaseID(BaseNumber baseID)
        {
            BaseID = (int)baseID;
        }

        public PyObjectBase<T> this[int id]
        {
            get
            {
                if (objects.TryGetValue(id, out PyObjectBase<T> obj))
                {
                    return obj;
                }
                return null;
            }
        }

        public virtual void Clear()
        {
            // Keys are copied first because disposing a wrapper calls back into ReleaseID, which
            // removes it from objects during the loop.
            foreach (var id in objects.Keys.ToArray())
            {
                this[id].Dispose();
            }
            // Resets allocation so IDs start again at BaseID.
            CountID = 0;
            objects.Clear();
            FreeIDs.Clear();
        }

        public virtual void Dispose()
        {
            Clear();
        }

        public virtual bool ReleaseID(int id)
        {
            if (objects.TryGetValue(id, out PyObjectBase<T> obj))
            {
                objects.Remove(id);
                _ReleaseID(id);
                return true;
            }
            return false;
        }

        protected virtual int CreateObject(PyObjectBase<T> pyObj, T obj)
        {
            if (pyObj != null)
            {
                // A -1 from CreateID means no ID is free; the object is then not registered and -1
                // is returned.
                int id = CreateID();

                if (id >= 0)
                {
                    // Registered before Initialize, so OnUpdateObject already runs with the ID in
                    // place.
                    objects[id] = pyObj;
                    pyObj.Initialize(this, id, obj);
                    return id;
                }
            }
            return -1;
        }

        protected int CreateID()
        {
            // Fresh IDs are issued first; freed IDs are reused, oldest first, only after all 4096
            // have been issued once.
            if (CountID < LimitID)
            {
                return BaseID + CountID++;
            }
            else if (FreeIDs.Count > 0)
            {
                var id = FreeIDs.First.Value;
                FreeIDs.RemoveFirst();
                return id;
            }
            return -1;
        }

        protected bool _ReleaseID(int id)
        {
            if (IsValidID(id))
            {
                FreeIDs.AddLast(id);
                return true;
            }
            return false;
        }

        protected bool IsValidID(int id)
        {
            // The offset from the base must fall in 0..4095: with base 0x10000, 0x10FFF is valid
            // and 0x11000 is not.
            id -= BaseID;
            return (0 <= id && id < LimitID) ? true : false;
        }
    }
}
