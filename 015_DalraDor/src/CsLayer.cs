/*
 * Ties a node of the layer tree to a Unity GameObject. Construction registers an ID, then creates
 * a GameObject named from that ID and adds a LayerGameObject component to it. Reparenting in the
 * tree is mirrored by reparenting that component. UpdateStatus copies the current status into the
 * transform before the shared display logic runs.
 */
using UnityEngine;

namespace DalraDor
{
	public class CsLayer : CsLayerBase
	{
		public LayerGameObject LayerGameObject { get; private set; } = null;

		//----- -----
		public CsLayer()
		{
			// Set before the ID is made, because CsLayerId reads LayerType to choose the number.
			// Initialize then names the object from that number, e.g. "Layer 3".
			LayerType = LayerType.Layer;
			LayerId = new CsLayerId(this);
			Initialize();
		}

		public override void Dispose()
		{
			if (!isDispose)
			{
				GameObject.Destroy(LayerGameObject);
				if (BaseGameObject != null)
				{
					GameObject.Destroy(BaseGameObject);
					BaseGameObject = null;
				}
			}

			base.Dispose();
		}

		public override void Reset()
		{
			foreach (var layer in InnerLayers)
			{
				layer.Reset();
			}
		}

		//----- -----

		private void Initialize()
		{
			BaseGameObject = new GameObject();
			BaseGameObject.name = string.Format("Layer {0}", LayerId.IdNumber);
			BaseGameObject.transform.localPosition = Vector3.zero;

			LayerGameObject = BaseGameObject.AddComponent<LayerGameObject>();
			LayerGameObject.Initialize(this);
		}

		protected override void OnChangeParent(CsLayerBase parentLayer)
		{
			base.OnChangeParent(parentLayer);

			// Only a CsLayer parent has a GameObject to attach to; for other parent types only the
			// base bookkeeping runs.
			var csLayer = parentLayer as CsLayer;
			if (csLayer == null)
			{
				return;
			}

			LayerGameObject?.SetParent(csLayer.LayerGameObject);
		}

		public void SetRootLayer(CsLayerSet layerSet)
		{
			var parentGameObject = layerSet.gameObject;

			LayerGameObject?.SetParent(parentGameObject);
			BaseGameObject.transform.localPosition = Vector3.zero;

			this.LayerGameObject.name = "RootLayer";

			this.LayerName = layerSet.Name;
		}

		public override void UpdateStatus()
		{
			var s = this.Status;
			var t = this.BaseGameObject.transform;

			t.localPosition = s.Position.FlipY();
			t.rotation = s.Quaternion;
			t.localScale = s.Scale;

			base.UpdateStatus();
		}
	}
}
