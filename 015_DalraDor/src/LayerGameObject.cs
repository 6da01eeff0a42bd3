/*
 * Component on a CsLayer's GameObject that asks the owning layer each frame whether its position
 * changed, then writes it as local position with y negated. Initialize must run before the first
 * Update, because Update reads OwnerLayer.
 */
using UnityEngine;

namespace DalraDor
{
	public class LayerGameObject : MonoBehaviour
	{
		private CsLayer OwnerLayer;
		private Vector3 Position;

		private void Start()
		{
		}

		private void Update()
		{
			if (OwnerLayer.GetUpdatePosition(out Position))
			{
				UpdatePosition();
			}
		}

		private void UpdatePosition()
		{
			transform.localPosition = new Vector3(Position.x, -Position.y, Position.z);
		}

		//----- -----

		public void Initialize(CsLayer layer)
		{
			OwnerLayer = layer;
		}

		public void SetParent(LayerGameObject parentLayer)
		{
			SetParent(parentLayer.gameObject);
		}

		public void SetParent(GameObject gameObject)
		{
			transform.SetParent(gameObject.transform, false);
		}
	}
}
