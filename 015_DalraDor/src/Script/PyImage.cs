/*
 * Script handle for an AtxImage; it disposes the image before the base class returns its ID to the
 * manager.
 */
using DalraDor;

namespace DalraDor.Script
{
    public class PyImage : PyObjectBase<AtxImage>
    {
        public override void ReleaseObject()
        {
            PyObject?.Dispose();

            base.ReleaseObject();
        }

        public override string type() { return nameof(PyImage); }
    }
}
