/*
 * Attaches a MonoBehaviour to a UI object's collision GameObject that links back to that UI and
 * keeps the collider the UI creates; SetCollider needs the parent set by Setup or SetParent.
 */
using UnityEngine;

namespace DalraDor.UI
{
	public class CollisionComponentUI : MonoBehaviour
	{
		public IObjectUI ParentObject { get; private set; }

		public Collider Collider { get; private set; }

		public static CollisionComponentUI Setup(IObjectUI ui)
		{
			var collisionComponent = ui.CollisionGameObject.AddComponent<CollisionComponentUI>();
			collisionComponent.SetParent(ui);

			return collisionComponent;
		}

		public void SetParent(IObjectUI ui)
		{
			ParentObject = ui;
		}

		public Collider SetCollider()
		{
			Collider = ParentObject.CreateCollider();

			return Collider;
		}
	}
}
