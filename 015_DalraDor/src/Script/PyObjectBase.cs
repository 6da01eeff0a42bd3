/*
 * Base for script objects that wrap one engine object of type T and remember the manager and ID
 * they were registered under. Initialize binds all three and calls OnUpdateObject for subclass
 * setup. ReleaseObject, reached through Dispose or release, returns the ID to the manager and
 * clears the references.
 */
namespace DalraDor.Script
{
    public class PyObjectBase<T> : System.IDisposable where T : class, new()
    {
        public T PyObject { get; private set; } = null;

        protected PyManagerBase<T> Manager { get; private set; } = null;

        protected int ID { get; private set; }

        protected bool IsEnable { get { return (PyObject == null) ? false : true; } }

        /// <summary>
        /// Set by SetStatic; PyLayer and PyLayerBase skip renaming or disposing a static object.
        /// </summary>
        protected bool IsStatic { get; private set; } = false;

        public virtual void Dispose()
        {
            ReleaseObject();
        }

        public virtual void ReleaseObject()
        {
            // Only a bound object returns its ID, so a second release just clears the references;
            // id() reads 0 afterwards.
            if (PyObject != null)
            {
                Manager?.ReleaseID(ID);
                ID = 0;
            }
            PyObject = null;
            Manager = null;
        }

        protected virtual void OnUpdateObject(T obj)
        {
            // Do nothing.
        }

        public void Initialize(PyManagerBase<T> manager, int id, T obj)
        {
            PyObject = obj;
            Manager = manager;
            ID = id;

            OnUpdateObject(obj);
        }

        public void SetStatic()
        {
            // Static can only be chosen before Initialize binds an object.
            if (PyObject == null)
            {
                IsStatic = true;
            }
        }

        public virtual string type() { return nameof(PyObjectBase<T>); }

        public int id() { return ID; }

        /// <summary>
        /// Releases the specified object.
        /// </summary>
        public virtual void release()
        {
            ReleaseObject();
        }
    }
}
