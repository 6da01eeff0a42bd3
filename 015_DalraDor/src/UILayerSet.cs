/*
 * A 2D layer set of the UI type named "UILayerSet". Its empty Start skips the base Start, and its
 * Update calls the base.
 */
using UnityEngine;

namespace DalraDor
{
    public class UILayerSet : Visual2DLayerSet
    {
        public UILayerSet()
        {
            LayerSetType = LayerSetType.UI;

            this.Name = "UILayerSet";
        }

        protected override void Start()
        {
        }

        protected override void Update()
        {
            base.Update();
        }
    }
}
