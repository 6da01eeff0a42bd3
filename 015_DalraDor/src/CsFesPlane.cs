/*
 * Extends CsPlane with an extra PlaneFesVramMaskGameObject. The mask object is created beside the
 * base, render and VRAM objects, disposed with them, and resized whenever the VRAM position
 * changes. SetVramPosition moves the VRAM object and its children, passes the new region to any
 * linked VRAM, resizes the mask and records the new VRAM rectangle.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

using DalraDor.Status;

namespace DalraDor
{
	using File;
	using MessagePack;

	public class CsFesPlane : CsPlane
	{
		public PlaneFesVramMaskGameObject PlaneFesVramMaskGameObject { get; private set; }

		public CsFesPlane() : base()
		{
		}

		protected override void Initialize()
		{
			BaseGameObject = new GameObject();
			// BaseGameObject
			PlaneBaseGameObject = BaseGameObject.AddComponent<PlaneBaseGameObject>();
			PlaneBaseGameObject.Initialize(this);
			// MeshGameObject
			var go = new GameObject();
			PlaneRenderGameObject = go.AddComponent<PlaneRenderGameObject>();
			PlaneRenderGameObject.Initialize(this);
			// VramGameObject
			go = new GameObject();
			PlaneVramGameObject = go.AddComponent<PlaneVramGameObject>();
			PlaneVramGameObject.Initialize(this);
			// FesMaskGameObject
			go = new GameObject();
			PlaneFesVramMaskGameObject = go.AddComponent<PlaneFesVramMaskGameObject>();
			PlaneFesVramMaskGameObject.Initialize(this);
		}
		/// <summary>
		/// Each object is null-checked and its field cleared, so a repeated call skips anything
		/// already released.
		/// </summary>
		protected override void DestroyObject()
		{
			if (PlaneRenderGameObject != null)
			{
				PlaneRenderGameObject.Dispose();
				PlaneRenderGameObject = null;
			}
			if (PlaneBaseGameObject != null)
			{
				PlaneBaseGameObject.Dispose();
				PlaneBaseGameObject = null;
			}
			if (PlaneFesVramMaskGameObject != null)
			{
				PlaneFesVramMaskGameObject.Dispose();
				PlaneFesVramMaskGameObject = null;
			}
			if (PlaneVramGameObject != null)
			{
				PlaneVramGameObject.Dispose();
				// The VRAM component sits on its own GameObject, which is destroyed explicitly;
				// the base GameObject goes last.
				UnityEngine.Object.Destroy(PlaneVramGameObject.gameObject);
				PlaneVramGameObject = null;
			}
			if (BaseGameObject != null)
			{
				UnityEngine.Object.Destroy(BaseGameObject);
				BaseGameObject = null;
			}
		}

		//============================================================
		// @ VRAMê›íË
		//============================================================
		public override void SetVramPosition(Vector2Int vramPosition, Vector2Int size)
		{
			// PosèÍèäÇïœçX
			TransformUtility.ChangeLocalPositionWithChildren(
				PlaneVramGameObject.transform, (Vector2)vramPosition.FlipY());
			// ëàÇÃPlane
			linkVram?.SetPlane(this, vramPosition, size);

			// The mask takes the new VRAM size on every move.
			PlaneFesVramMaskGameObject.SetSize(size);

			RectInt[] subRectList = new RectInt[] {
				new RectInt(0, 0, size.x, size.y) };

			// Invalidate is called once while the old VramRect is still set and once after the new
			// one is stored.
			Invalidate();
			VramRect = new RectInt(vramPosition, size);
			Invalidate();
		}
	}
}
