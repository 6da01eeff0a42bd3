/*
 * Shows a captured or supplied render texture on a plane, using a PlaneCaptureGameObject component
 * that owns the renderer. MakeCapture creates a capture texture on first use, captures at a fixed
 * priority depth and hands the texture to SetTexture. SetTexture binds the texture with a render
 * mode and optional mask, then moves the plane to that texture's depth. On each update
 * UpdateStatus rebuilds the transform from the layer status and reapplies the depth stored in
 * capturePriority. The remaining setters pass alpha, level, blur, blend and active state to the
 * component while it exists.
 */
using System;
using UnityEngine;

using DalraDor.Status;

namespace DalraDor
{
	using File;
	using MessagePack;

	public class CsCapturePlane : CsPlaneBase
	{
		public enum RenderMode
		{
			Normal,     // 通常
			Rdraw,
			Rwipe,
			RfmosMosaic,
			RfmosBlur,
			Rwmos,
			Blur,
		};

		public enum BlurMode
		{
			Mosaic,
			Blur,
		};

		//============================================================
		// @ ïïâÊñ Renderer
		//============================================================
		public PlaneCaptureGameObject PlaneCaptureGameObject { get; private set; }
		/// <summary>
		/// Z depth kept between updates; SetTexture and SetPriority write it and UpdateStatus
		/// reapplies it.
		/// </summary>
		private float capturePriority = 0.0F;
		public override Renderer Renderer
		{
			get
			{
				return (PlaneCaptureGameObject != null) ? PlaneCaptureGameObject.MeshRenderer : null;
			}
		}
		/// <summary>
		/// Created on the first MakeCapture and reused by later captures until DestroyObject
		/// disposes it.
		/// </summary>
		private CsGraphicCaptureTexture captureTexture;

		//============================================================
		// @ èâä˙âª
		//============================================================
		public CsCapturePlane()
		{
			LayerType = LayerType.CapturePlane;
			LayerId = new CsLayerId(this, -1);
			Initialize();
		}
		private void Initialize()
		{
			BaseGameObject = new GameObject("CapturePlane");
			PlaneCaptureGameObject = BaseGameObject.AddComponent<PlaneCaptureGameObject>();
			PlaneCaptureGameObject.Initialize(this);
		}
		//------------------------------------------------------------
		// @ îjä
		public override void Dispose()
		{
			if (isDispose == false)
			{
				DestroyObject();
			}
			base.Dispose();
		}
		~CsCapturePlane()
		{
			Dispose();
		}
		private void DestroyObject()
		{
			try
			{
				if (BaseGameObject != null)
				{
					// Exceptions from destroying the GameObject are swallowed, so the component
					// and capture texture below are still disposed.
					UnityEngine.Object.Destroy(BaseGameObject);
					BaseGameObject = null;
				}
			}
			catch { }
			if (PlaneCaptureGameObject != null)
			{
				PlaneCaptureGameObject.Dispose();
				PlaneCaptureGameObject = null;
			}
			if (captureTexture != null)
			{
				captureTexture.Dispose();
				captureTexture = null;
			}
		}

		//============================================================
		// @ ÉIÉuÉWÉFÉNÉgñº
		//============================================================
		protected override void UpdateObjectName(string name)
		{
			if (PlaneCaptureGameObject != null)
			{
				PlaneCaptureGameObject.SetName();
			}
		}

		//============================================================
		// @ Hierarchy
		//============================================================
		protected override void OnChangeParent(CsLayerBase parentLayer)
		{
			base.OnChangeParent(parentLayer);
			if (PlaneCaptureGameObject != null)
			{
				PlaneCaptureGameObject.SetHierarchy();
			}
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
			// GameObjectèÛë‘çXêV
			if (PlaneCaptureGameObject != null)
			{
				var st = Status as PlaneVisualStatus;
				var go = PlaneCaptureGameObject.transform;
				// Position and Shift are each Y-flipped and summed. z is then replaced by
				// capturePriority, so the depth set by SetTexture or SetPriority survives the
				// rebuild.
				var pos = st.Position.FlipY() + st.Shift.FlipY();
				pos.z = capturePriority;
				go.localPosition = pos;
				go.rotation = st.Quaternion;
				go.localScale = st.Scale;
				// ÉJÉâÅ[
				Color32 color;
				if (VisualStatusSet.GetUpdateColor(out color))
				{
					if (PlaneCaptureGameObject != null)
					{
						PlaneCaptureGameObject.SetColor(color);
					}
				}

				base.UpdateStatus();
			}
		}

		public void SetTexture(RenderMode mode, CsGraphicRenderTexture texture, Texture2D mask = null)
		{
			if (PlaneCaptureGameObject != null)
			{
				if (texture != null)
				{
					var st = this.Status;
					if (texture.renderTexture != null)
					{
						// The texture is bound only when it has a backing RenderTexture; otherwise
						// the mode, mask and depth stay as they were.
						PlaneCaptureGameObject.SetTexture(mode, texture.renderTexture, mask);

						var go = PlaneCaptureGameObject.transform;
						var pos = go.position;
						// The plane moves to the negated near Z of the texture, and that value is
						// kept for UpdateStatus.
						pos.z = -texture.nearZ;
						capturePriority = pos.z;
						go.position = pos;
					}
				}
			}
		}
		public void MakeCapture(RenderMode mode)
		{
			// Fixed priority for captures; PlanePriorityToZ turns 30000 into a Z of -350.
			var priority = 30000;

			if (PlaneCaptureGameObject != null)
			{
				if (captureTexture == null)
				{
					captureTexture = new CsGraphicCaptureTexture();
				}
				float z = PlanePriorityToZ(priority);
				captureTexture.Capture(z, 0, 0, 0);
				SetTexture(mode, captureTexture, null);
			}
		}

		public void SetAlpha(float alpha)
		{
			if (PlaneCaptureGameObject != null)
			{
				PlaneCaptureGameObject.SetAlpha(alpha);
			}
		}

		public void SetLevel(float lv)
		{
			if (PlaneCaptureGameObject != null)
			{
				PlaneCaptureGameObject.SetLevel(lv);
			}
		}

		public void SetLevel(int lv)
		{
			if (PlaneCaptureGameObject != null)
			{
				// Clamps the integer level to 0..512 and divides by 256, giving 0 to 2: 256
				// becomes 1.0, 384 becomes 1.5, 600 becomes 2.0 and -5 becomes 0.
				var level = Math.Max(0, Math.Min(512, lv)) / 256f;
				PlaneCaptureGameObject.SetLevel(level);
			}
		}

		public void SetPriority(float z)
		{
			if (PlaneCaptureGameObject != null)
			{
				var go = PlaneCaptureGameObject.transform;
				Vector3 pos = go.position;
				pos.z = z;
				go.position = pos;
			}
			// Kept so that later UpdateStatus calls keep placing the plane at this depth.
			capturePriority = z;
		}
		public void SetBlurLevel(float level)
		{
			if (PlaneCaptureGameObject != null)
			{
				PlaneCaptureGameObject.SetBlurLevel(level);
			}
		}

		public void SetActive(bool active)
		{
			if (PlaneCaptureGameObject != null)
			{
				PlaneCaptureGameObject.SetActive(active);
			}
		}

		public override void SetBlendMode(BlendMode mode)
		{
			base.SetBlendMode(mode);
			if (PlaneCaptureGameObject != null)
			{
				PlaneCaptureGameObject.SetBlendMode(mode);
			}
		}
		public void SetStatusDisplayImmediately(bool value)
		{
			SetStatusDisplay(value);
			var com = PlaneCaptureGameObject;
			if (com != null)
			{
				// Also toggles the GameObject at once, so the change takes effect without waiting
				// for the next status update.
				com.gameObject.SetActive(value);
			}
		}

		protected float PlanePriorityToZ(float pri)
		{
			// A higher priority gives a Z closer to zero: 65000 gives 0, 30000 gives -350 and 0
			// gives -650.
			return -((65000.0F - pri) / 100.0F);
		}
	}
}
