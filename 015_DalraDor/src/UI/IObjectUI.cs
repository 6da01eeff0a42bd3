/*
 * A contract for UI objects that sit in a container or an indexed array. Each carries a base
 * layer, a layer, a collision GameObject and a visual status set. It is driven by per-frame
 * Update, setup from a script task, graphic pattern selection, and focus and touch callbacks.
 */
using DalraDor.Script;
using DalraDor.Status;
using UnityEngine;

namespace DalraDor.UI
{
	public interface IObjectUI
	{
		string							Name { get; set; }
		UIContainer						ParentContainer { get; }
		IArrayUI						ParentArray { get; }
		int								ArrayIndex { get; }

		CsLayerBase						BaseLayer { get; }
		CsLayerBase						Layer { get; }

		GameObject						CollisionGameObject { get; }
		CommonVisualStatusSet			VisualStatusSet { get; }

		void Dispose();
		/// <summary>
		/// Records the owning array and the slot index, which ParentArray and ArrayIndex then
		/// return.
		/// </summary>
		void SetParentArray(IArrayUI array, int index);
		void SetParent(CsLayerBase parentLayer);
		void Update(float deltaTime);
		void Setup(IScriptTask task);
		void SetActive(bool isActive);
		void SetGraphicPatterns(IImageFileUI image, string name, int[] ids);
		void SetPatternIndex(int index);
		/// <summary>
		/// Returns a Collider, while CollisionGameObject is exposed separately.
		/// </summary>
		Collider CreateCollider();
		void OnFocusEnter();
		void OnFocusLeave();
		void OnTouchDown();
		void OnTouchUp();
		void OnTouchMove(Vector2 deltaPos);
	}
}
