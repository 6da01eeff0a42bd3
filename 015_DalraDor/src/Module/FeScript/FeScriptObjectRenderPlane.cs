/*
 * Plane that shows a blurred screen capture. Initialize turns clipNear (the NEAR parameter, 30000
 * by default) into a z value with PlanePriorityToZ, captures at that depth into a
 * CsGraphicCaptureTexture and shows it through a CsCapturePlane in Blur mode. Update captures
 * again at the same depth on every frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectRenderPlane : FeScriptObjectCPlane
	{
		/// <summary>
		/// Capture depth taken from clipNear, separate from the base Priority that places the plane
		/// itself.
		/// </summary>
		private float priority;

		private CsGraphicCaptureTexture captureTexture;

		private int clipNear = 30000;

		public FeScriptObjectRenderPlane(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = ObjectType.RENDERPLANE;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			for (int i = 0; i < head.Count && i < param.Count; i++)
			{
				if (head[i] == InitializeHead.NEAR)
				{
					clipNear = param[i].paramInt;
				}
			}
		}

		public override void Initialize()
		{
			priority = PlanePriorityToZ(clipNear);
			captureTexture = new CsGraphicCaptureTexture();
			captureTexture.Capture(priority);
			CsCapturePlane csCapturePlane = new CsCapturePlane();
			csCapturePlane.SetTexture(CsCapturePlane.RenderMode.Blur, captureTexture, null);
			csCapturePlane.SetParentLayer(scriptPlayer.FesLayerSet.RootLayer);
			csCapturePlane.UpdateKeyName(finalObjectName);
			csPlane = csCapturePlane;
			csObject = csPlane;
			SetPriority();
			ApplyStatus();
		}

		public override void Dispose()
		{
			if (captureTexture != null)
			{
				captureTexture.Dispose();
				captureTexture = null;
			}
			base.Dispose();
		}

		/// <summary>
		/// Has no effect before Initialize, because the cast yields null.
		/// </summary>
		public void SetBlurLevel(int level)
		{
			(csPlane as CsCapturePlane)?.SetBlurLevel(level);
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);
			// The null check covers Update before Initialize or after Dispose.
			captureTexture?.Capture(priority);
		}

		public override void Sleep()
		{
			base.Sleep();
		}

		public override void Resume()
		{
			base.Resume();
		}
	}
}
