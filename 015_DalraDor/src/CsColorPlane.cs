/*
 * Draws a flat colored rectangle as a plane layer. Initialize builds three objects: a base
 * GameObject holding a PlaneBaseGameObject, a separate object with a PlaneColorGameObject that
 * draws the rectangle at the current size, and a PlaneVramGameObject. UpdateStatus places the base
 * from the layer status, scaled by ScreenMag, Y-flipped and offset by the resolution offset. It
 * then offsets the color mesh by the anchor and applies any changed color and the rendering order.
 * The size is saved under "width" and "height", read back in OnLoadData, and applied to the mesh
 * only in OnAfterLoad.
 */
using System;
using UnityEngine;

using MessagePack;
using System.Collections.Generic;
using DalraDor.Status;

namespace DalraDor
{
	using File;

	public class CsColorPlane : CsPlaneBase
	{
		/// <summary>
		/// Save keys for the size; GetSavePackKeys lists the same two.
		/// </summary>
		const string strWidth = "width";
		const string strHeight = "height";

		//============================================================
		// @ îñï˙ÉÅÉbÉVÉÖ Renderer
		//============================================================
		public override Renderer Renderer
		{
			get
			{
				return (PlaneColorGameObject != null) ? PlaneColorGameObject.MeshRenderer : null;
			}
		}

		public PlaneColorGameObject PlaneColorGameObject { get; private set; }

		public PlaneVramGameObject PlaneVramGameObject { get; private set; }

		/// <summary>
		/// Default size applied during Initialize; SetSize or a load replaces it.
		/// </summary>
		private Vector2Int plSize = new Vector2Int(1280, 720);

		//============================================================
		// @ èâä˙âª
		//============================================================
		public CsColorPlane()
		{
			LayerType = LayerType.ColorPlane;
			LayerId = new CsLayerId(this, -1);
			Initialize();
		}

		//------------------------------------------------------------
		// @ îjä
		//------------------------------------------------------------
		public override void Dispose()
		{
			if (isDispose == false)
			{
				DestroyObject();
			}
			base.Dispose();
		}
		~CsColorPlane()
		{
			Dispose();
		}

		//============================================================
		// @ ÉIÉuÉWÉFÉNÉgñº
		//============================================================
		protected override void UpdateObjectName(string name)
		{
			PlaneColorGameObject?.SetName();
			PlaneBaseGameObject?.SetName();
			PlaneVramGameObject?.SetName();
		}

		//============================================================
		// @ êÊì™
		//============================================================
		private void Initialize()
		{
			VisualStatusSet.Clear();
			BaseGameObject = new GameObject();
			// BaseGameObject
			PlaneBaseGameObject = BaseGameObject.AddComponent<PlaneBaseGameObject>();
			PlaneBaseGameObject.Initialize(this);
			// ColorGameObject
			var go = new GameObject();
			PlaneColorGameObject = go.AddComponent<PlaneColorGameObject>();
			PlaneColorGameObject.Initialize(this);
			// Must come after the color component exists, because SetSize writes straight to it.
			SetSize(plSize);
			// VramGameObject
			go = new GameObject();
			PlaneVramGameObject = go.AddComponent<PlaneVramGameObject>();
			PlaneVramGameObject.Initialize(null);
		}
		private void DestroyObject()
		{
			PlaneColorGameObject.Dispose();
			PlaneColorGameObject = null;

			PlaneBaseGameObject.Dispose();
			PlaneBaseGameObject = null;

			if (PlaneVramGameObject != null)
			{
				PlaneVramGameObject.Dispose();
				// The VRAM component lives on its own GameObject, so that object is destroyed here
				// as well as the component disposed.
				UnityEngine.Object.Destroy(PlaneVramGameObject.gameObject);
				PlaneVramGameObject = null;
			}
			// The base GameObject is destroyed last, after the components created on it and beside
			// it are released.
			UnityEngine.Object.Destroy(BaseGameObject);
			BaseGameObject = null;
		}

		//============================================================
		// @ HierarchyçXêV
		//============================================================
		protected override void OnChangeParent(CsLayerBase parentLayer)
		{
			base.OnChangeParent(parentLayer);
			PlaneBaseGameObject.SetHierarchy();
		}

		//============================================================
		// @ êVÉÇÅ[ÉVÉáÉì
		//============================================================
		public override bool SetMotion(string[] param)
		{
			return MotionPlayer.SetPlaneMotion(VisualStatusSet, param);
		}

		//============================================================
		// @ èÛë‘çXêV
		//============================================================
		public override void UpdateStatus()
		{
			var st = Status as PlaneVisualStatus;
			// GameObjectèÛë‘çXêV
			var basGo = PlaneBaseGameObject.transform;
			var colGo = PlaneColorGameObject.transform;

			var off = (Vector3)SingletonClass<SystemData>.Instance.ResolutionOffset;
			var pos = st.Position;
			// Only Position is scaled by ScreenMag, not Shift. Position (100, 50) with ScreenMag
			// 1.5 becomes (150, 75) before the flip, and Shift is then added unscaled.
			pos.x *= st.ScreenMag;
			pos.y *= st.ScreenMag;
			pos = pos.FlipY() + st.Shift.FlipY();
			// ResolutionOffset is added after the flip, so it is not flipped itself.
			var position = pos + off;
			basGo.localPosition = position;
			basGo.rotation = st.Quaternion;
			basGo.localScale = st.Scale;
			// The color mesh is offset by the negated, Y-flipped anchor, relative to its parent.
			colGo.localPosition = -st.Anchor.FlipY();
			// ÉJÉâÅ[
			Color32 color;
			if (VisualStatusSet.GetUpdateColor(out color))
			{
				if (PlaneColorGameObject != null)
				{
					PlaneColorGameObject.SetColor(color);
				}
			}
			// çXêV
			SetRenderingOrder(Priority);

			base.UpdateStatus();
		}

		/// <summary>
		/// MeshçXêVÇìÆãã
		/// </summary>
		public void UpdateMeshNow()
		{
			// Asks the color component to rebuild its mesh now; nothing happens when the component
			// is gone.
			PlaneColorGameObject?.UpdateNow();
		}

		/// <summary>
		/// ÉTÉCÉYê›íË
		/// </summary>
		/// <param name="size"></param>
		public void SetSize(Vector2Int size)
		{
			plSize = size;
			// RegionÇïœçXÇ∑ÇÈ
			PlaneColorGameObject.SetSize(plSize);
		}
		/// <summary>
		/// ÉTÉCÉYê›íË
		/// </summary>
		/// <param name="size"></param>
		public void SetSize(Vector2 size)
		{
			// Each component is truncated toward zero, so (640.9, 360.5) becomes 640 by 360.
			plSize = new Vector2Int((int)size.x, (int)size.y);
			// RegionÇïœçXÇ∑ÇÈ
			PlaneColorGameObject.SetSize(plSize);
		}

		public override void SetBlendMode(BlendMode mode)
		{
			base.SetBlendMode(mode);
			if (PlaneColorGameObject != null)
			{
				PlaneColorGameObject.SetBlendMode(mode);
			}
		}

		//============================================================
		// @ ÉZÅ[Éu
		//============================================================
		public override void OnSaveData(SaveBuffer saveBuffer)
		{
			base.OnSaveData(saveBuffer);
			saveBuffer.SetInt(strWidth, plSize.x);
			saveBuffer.SetInt(strHeight, plSize.y);
		}

		//============================================================
		// @ ÉçÅ[Éh
		//============================================================
		public override bool OnLoadData(SaveBuffer saveBuffer)
		{
			var result = base.OnLoadData(saveBuffer);
			// Only the field is set here; the mesh is resized in OnAfterLoad once loading has
			// finished.
			plSize.x = saveBuffer.GetInt(strWidth);
			plSize.y = saveBuffer.GetInt(strHeight);
			return result;
		}

		public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			base.OnDebugData(saveBuffer, text);
			var meta = newVisualStatus;
			text.Add("[ColorPlaneParam]");
			// The size shown comes from the saved buffer, not from the live plane.
			text.Add("width : " + saveBuffer.GetInt(strWidth).ToString());
			text.Add("height : " + saveBuffer.GetInt(strHeight).ToString());
		}

		public override List<string> GetSavePackKeys()
		{
			var keys = base.GetSavePackKeys();
			// Appends to the base class's key list, so the base keys come before these two.
			keys.AddRange(new string[] { strWidth, strHeight });
			return keys;
		}

		public override bool OnAfterLoad()
		{
			var result = base.OnAfterLoad();
			// Pushes the loaded size to the color mesh.
			SetSize(plSize);
			return result;
		}
	}
}
