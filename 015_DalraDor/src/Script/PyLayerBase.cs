using DalraDor;
using DalraDor.Status;
using System;
using UnityEngine;

namespace DalraDor.Script
{
    /// <summary>
    /// Shared script API for layer-like objects, which reads and writes their visual status.
    /// </summary>
    public class PyLayerBase<T> : PyCsObjectBase<T> where T : CsLayerBase, new()
    {
        private CommonVisualStatus Status { get { return PyObject.Status; } }

        public override void ReleaseObject()
        {
            // Static objects belong to the scene, so the wrapper must not dispose them.
            if (!IsStatic)
            {
                PyObject?.Dispose();
            }

            base.ReleaseObject();
        }

        public override string type() { return "PyLayerBase"; }

        /// <summary>
        /// Specify the upper layer.
        /// </summary>
        public void parent(PyLayer parentLayer)
        {
            // parentLayer must be bound, because its PyObject is used directly.
            PyObject.SetParentLayer(parentLayer.PyObject);
        }

        /// <summary>
        /// Set to display state.
        /// </summary>
        public void on()
        {
            Status.IsDisplay = true;

            DalraDor.Log($"py on");
        }

        /// <summary>
        /// Sets to non-display state.
        /// </summary>
        public void off()
        {
            Status.IsDisplay = false;
        }

        /// <summary>
        /// Gets the position of the object.
        /// </summary>
        public (float x, float y, float z) pos()
        {
            var pos = Status.Position;
            return (pos.x, pos.y, pos.z);
        }

        /// <summary>
        /// Sets the position of the object.
        /// </summary>
        public void pos(float x, float y)
        {
            // Keeps the current z so a 2D move does not change depth.
            var position = new Vector3(x, y, Status.Position.z);
            Status.Position = position;
        }

        /// <summary>
        /// Sets the position of the object.
        /// </summary>
        public void pos(float x, float y, float z)
        {
            var position = new Vector3(x, y, z);
            Status.Position = position;

            // z には anchor も反映
            var anchor = Status.Anchor;
            anchor.z = z;
            Status.Anchor = anchor;
        }

        /// <summary>
        /// Sets the size of the object.
        /// </summary>
        public void scale(float scale)
        {
            // z scale stays at 1 so only the 2D size changes.
            var sc = new Vector3(scale, scale, 1f);
            Status.Scale = sc;
        }

        /// <summary>
        /// Sets the size of the object.
        /// </summary>
        public void scale(float x, float y)
        {
            var sc = new Vector3(x, y, 1f);
            Status.Scale = sc;
        }

        /// <summary>
        /// Sets the color of the object.
        /// </summary>
        public void color(float r, float g, float b, float a = 1f)
        {
            // Components are in the 0-1 range and are converted to 0-255 bytes.
            Color32 col = new Color(r, g, b, a);
            Status.Color = col;
        }

        /// <summary>
        /// Gets the transparency of the object.
        /// </summary>
        public void blend(float a = 1f)
        {
            // Scales by 256 and clamps, e.g. 0.5 gives 128 and 1.0 gives 255 rather than 256.
            int blend = Math.Max(0, Math.Min(255, (int)(a * 256f)));

            var col = Status.Color;
            col.a = (byte)blend;
            Status.Color = col;
        }
    }
}
