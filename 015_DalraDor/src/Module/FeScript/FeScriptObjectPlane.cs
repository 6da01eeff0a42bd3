/*
 * Plane that shows a region of the current VRAM, with the source position given by the VRAM
 * parameter. Initialize picks CsFesPlane when ReferenceVram is nonzero and CsPlane otherwise, then
 * links a CsGraphicMeshPacking to it. Image objects add or refresh their meshes through
 * LinkGraphic and UpdateGraphic, keyed by referenceId. With a viewport set, attached buttons
 * receive the visible area relative to the plane position after each motion status apply, and once
 * on the first Update after Initialize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectPlane : FeScriptObjectCPlane
	{
		private CsGraphicMeshPacking meshPacking;

		/// <summary>
		/// Set by Initialize when it applies a viewport; Update handles it once and then clears it.
		/// </summary>
		private bool changeViewport;

		protected Vector2 VramPosition = Vector2.zero;

		private HashSet<FeScriptObject> attachImage = new HashSet<FeScriptObject>();

		public FeScriptObjectPlane(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.PLANE;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			for (int i = 0; i < head.Count && i < param.Count; i++)
			{
				if (head[i] == InitializeHead.VRAM)
				{
					VramPosition = param[i].paramVector2;
				}
			}
		}

		public override void Initialize()
		{
			CsPlane csPlane = ((scriptPlayer.ReferenceVram != 0) ? new CsFesPlane() : new CsPlane());
			base.csPlane = csPlane;
			csObject = csPlane;
			enablePlayMotion = false;
			csPlane.SetParentLayer(scriptPlayer.FesLayerSet.RootLayer);
			// Both the VRAM position and the size are truncated to whole pixels.
			Vector2Int pos = new Vector2Int((int)VramPosition.x, (int)VramPosition.y);
			Vector2Int size = new Vector2Int((int)Size.x, (int)Size.y);
			csPlane.SetVram(scriptPlayer.CurrentVram, pos, size);
			csPlane.UpdateKeyName(finalObjectName);
			csPlane.EnableSortingOrder(false);
			if (isAttachParent)
			{
				csPlane.enableCorrectPosition = false;
			}
			// The packing exists only after Initialize, so LinkGraphic and UpdateGraphic depend on
			// Initialize having run.
			meshPacking = new CsGraphicMeshPacking();
			meshPacking.SetLinkPlane(csPlane);
			if (Viewport != Rect.zero)
			{
				csPlane.SetViewport(Viewport);
				changeViewport = true;
			}
			SetPriority();
			ApplyStatus();
		}

		public override void Dispose()
		{
			if (meshPacking != null)
			{
				meshPacking.Dispose();
				meshPacking = null;
			}
			attachImage.Clear();
			base.Dispose();
		}

		public void LinkGraphic(CsGraphic cg, float pri)
		{
			if (cg is CsGraphicMeshContainer mesh)
			{
				// Other CsGraphic kinds are skipped.
				meshPacking.AddMesh(cg.referenceId, pri, mesh);
			}
		}

		public void UpdateGraphic(CsGraphic cg)
		{
			if (cg is CsGraphicMeshContainer)
			{
				meshPacking.UpdateMesh(cg.referenceId);
			}
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);
			if (changeViewport)
			{
				SetActiveButtonArea();
				changeViewport = false;
			}
		}

		public override void Sleep()
		{
			base.Sleep();
		}

		public override void Resume()
		{
			base.Resume();
		}

		public void AttachImage(FeScriptObject obj)
		{
			if (!attachImage.Contains(obj))
			{
				attachImage.Add(obj);
			}
		}

		public void DettachImage(FeScriptObject obj)
		{
			if (attachImage.Contains(obj))
			{
				attachImage.Remove(obj);
			}
		}

		public override bool ApplyMotionStatus()
		{
			bool result = base.ApplyMotionStatus();
			SetActiveButtonArea();
			return result;
		}

		protected void SetActiveButtonArea()
		{
			if (!(Viewport == Rect.zero))
			{
				Vector2 vector = Status.Position;
				// The viewport is shifted by the plane position: viewport (100,50,200,80) at
				// position (30,20) gives (70,30,200,80).
				Rect viewArea = new Rect(Viewport.x - vector.x, Viewport.y - vector.y, Viewport.width, Viewport.height);
				foreach (FeScriptObject item in attachImage)
				{
					// Only buttons take the area; other attached objects are skipped.
					if (item is FeScriptObjectButton feScriptObjectButton)
					{
						feScriptObjectButton.SetActiveButtonArea(viewArea);
					}
				}
			}
		}
	}
}
