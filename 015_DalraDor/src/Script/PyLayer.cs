/*
 * Script-facing layer wrapper that names its GameObject PyLayer[id] on initialization, except for
 * static layers, which keep their existing name.
 */
using DalraDor;
using UnityEngine;

namespace DalraDor.Script
{
    public class PyLayer : PyLayerBase<CsLayer>
    {
        public PyLayer() { }

        protected override void OnUpdateObject(CsLayer layer)
        {
            if (IsStatic)
            {
                // Use GameObject name for static object name.
            }
            else
            {
                string name = $"PyLayer[{ID}]";
                layer.BaseGameObject.name = name;
            }
        }

        public override string type() { return nameof(PyLayer); }
    }
}
