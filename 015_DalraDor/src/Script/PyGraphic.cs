/*
 * Script-facing graphic object wrapping a CsGraphicMeshPacking. When the manager initializes it,
 * it creates a mesh container, parents the packing to the root layer of the default 2D layer set
 * and names it PyGraphic[id]. Scripts then call load to read an image via FileManager with the
 * IMAGE argument, or image to reuse a PyImage's picture. Both feed the one container and add it to
 * the packing under a mesh id and priority. ReleaseObject disposes the packing, the image that
 * load kept and the container.
 */
using DalraDor;
using System.IO;
using UnityEngine;

namespace DalraDor.Script
{
    public class PyGraphic : PyLayerBase<CsGraphicMeshPacking>
    {
        /// <summary>
        /// Image kept by load; it is disposed when replaced or on release. Images passed through
        /// image() are not stored here.
        /// </summary>
        private AtxImage currentImage;

        private CsGraphicMeshContainer currentContainer;

        public PyGraphic() { }

        public override void ReleaseObject()
        {
            PyObject?.Dispose();

            if (currentImage != null)
            {
                currentImage?.Dispose();
                currentImage = null;
            }

            if (currentContainer != null)
            {
                currentContainer?.Dispose();
                currentContainer = null;
            }

            base.ReleaseObject();
        }

        protected override void OnUpdateObject(CsGraphicMeshPacking packing)
        {
            // Created during initialization; load and image both rely on it, so they need the
            // object to be initialized first.
            currentContainer = new CsGraphicMeshContainer();
            currentContainer.enableStencil = false;
            currentContainer.UpdateStatus();

            var parentLayer = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer;
            packing.SetParentLayer(parentLayer);

            string name = $"PyGraphic[{ID}]";
            packing.UpdateKeyName(name);
        }

        private bool LoadImage(string fileName, int id = 0)
        {
            // A null image, or one the container rejects, returns false and keeps the previous
            // image.
            var image = SingletonClass<global::DalraDor.File.FileManager>.Instance.ReadAtxImage("IMAGE", fileName);
            if (image != null)
            {
                // Set data to mesh container.
                if (currentContainer.ReadFile(image, fileName, id))
                {
                    // The old image is disposed only after the new one has been accepted.
                    currentImage?.Dispose();
                    currentImage = image;
                    var packing = PyObject;
                    // load always adds the mesh with priority 10.
                    packing.AddMesh(id, 10f, currentContainer);
                    return true;
                }
            }
            return false;
        }

        private bool SetImage(PyImage image, string fileName, int id, int pri = 10)
        {
            // Set data to mesh container.
            if (currentContainer.ReadFile(image.PyObject, fileName, id))
            {
                var packing = PyObject;
                packing.AddMesh(id, pri, currentContainer);
                return true;
            }
            return false;
        }

        public override string type() { return nameof(PyGraphic); }

        /// <summary>
        /// Load the specified image.
        /// </summary>
        public bool load(string fileName, int id = 0)
        {
            return LoadImage(fileName, id);
        }

        /// <summary>
        /// Set the specified image.
        /// </summary>
        public bool image(PyImage pyImage, string fileName)
        {
            // Uses mesh id 0 and the default priority 10.
            return image(pyImage, fileName, 0);
        }

        /// <summary>
        /// Set the specified image.
        /// </summary>
        public bool image(PyImage pyImage, string fileName, int id, int pri = 10)
        {
            return SetImage(pyImage, fileName, id, pri);
        }
    }
}
