/*
 * Runs a two-phase blur or mosaic over a captured screen. In the first phase the level rises from
 * 1 to the given size. The screen is then recaptured, and in the second phase the level falls back
 * to 1, after which the plane is hidden and effect capture turned off. Each phase lasts half of
 * the given frame count at 60 fps.
 */
using DalraDor;
using DalraDor.Config;
using UnityEngine;

namespace DalraDor.Module.DalraDor2;

public class GlobalMotionWMosaic : GlobalMotionBase
{
	private CsGraphicCaptureTexture captureTexture;

	private CsCapturePlane capturePlane;

	private float fadeFrame;

	private float fadeTime;

	private float passTime;

	private float blurSize;

	private CsCapturePlane.RenderMode renderMode;

	private float Priority;

	private bool Direction;

	public GlobalMotionWMosaic(GlobalMotionManager manager)
		: base(manager)
	{
		SetFrame(30f);
		base.motionManager.cs2Data.cs2Player.isFadeEmote = false;
	}

	~GlobalMotionWMosaic()
	{
	}

	public override void Dispose()
	{
		base.Dispose();
	}

	public void Start(float frame, float size, int mode, float near)
	{
		SetFrame(frame);
		// The converted depth is kept because the screen is captured again at the midpoint.
		Priority = base.motionManager.cs2Data.PlanePriorityToZ(near);
		captureTexture = base.motionManager.renderMotionCaptureTexture;
		if (captureTexture.renderTexture == null)
		{
			captureTexture.Capture(Priority);
		}
		capturePlane = base.motionManager.renderMotionCapturePlane;
		capturePlane.SetStatusDisplayImmediately(true);
		renderMode = ((mode != 0) ? CsCapturePlane.RenderMode.RfmosBlur : CsCapturePlane.RenderMode.RfmosMosaic);
		capturePlane.SetTexture(renderMode, captureTexture);
		capturePlane.SetAlpha(1f);
		capturePlane.SetParentLayer(KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer);
		blurSize = size;
		Direction = false;
		execMotion = true;
		// Applies the starting level at once. Because this call uses up firstUpdate, the manager's
		// first Update already adds its full delta.
		Update(0f);
	}

	private void SetFrame(float frame)
	{
		if (SingletonClass<ConfigData>.Instance.Effect.SkipDrawEffect)
		{
			frame = 2f;
		}
		fadeFrame = frame;
		// Each phase takes half the frames: 30 frames gives 0.25 s per phase, or 0.5 s in total.
		fadeTime = frame / 60f * 0.5f;
	}

	public override bool Update(float deltaTime)
	{
		if (execMotion)
		{
			if (firstUpdate)
			{
				deltaTime = 0f;
				firstUpdate = false;
			}
			float blurLevel;
			if (!Direction)
			{
				passTime += deltaTime;
				if (passTime >= fadeTime)
				{
					passTime = fadeTime;
					Direction = true;
				}
				blurLevel = Mathf.Lerp(1f, blurSize, passTime / fadeTime);
				// At the midpoint the timer restarts and the screen is recaptured. The plane is
				// deactivated during the capture and then given the new texture.
				if (Direction)
				{
					passTime = 0f;
					capturePlane.SetActive(false);
					captureTexture.Capture(Priority);
					capturePlane.SetActive(true);
					capturePlane.SetTexture(renderMode, captureTexture);
				}
			}
			else
			{
				passTime += deltaTime;
				if (passTime >= fadeTime)
				{
					passTime = fadeTime;
					execMotion = false;
					isDestroy = true;
					capturePlane.SetStatusDisplay(false);
					capturePlane.UpdateStatus();
					base.motionManager.cs2Data.cs2Player.RenderEffectCapture(enable: false);
				}
				// The factor is reversed, so the level runs from blurSize back to 1.
				blurLevel = Mathf.Lerp(1f, blurSize, 1f - passTime / fadeTime);
			}
			if (renderMode == CsCapturePlane.RenderMode.RfmosMosaic)
			{
				// Mosaic converts the size into the screen width divided by the rounded size: on a
				// 1920-wide screen, size 40 gives 48.
				blurLevel = (float)SingletonClass<SystemData>.Instance.ScreenResolution.x / Mathf.Round(blurLevel);
			}
			capturePlane.SetBlurLevel(blurLevel);
		}
		return execMotion;
	}

	public override bool IsExecMotion()
	{
		return execMotion;
	}

	public override void TerminateMotion()
	{
		execMotion = false;
		isDestroy = true;
		capturePlane?.SetStatusDisplay(false);
		// Resets the blur to 1 so the shared plane does not keep this motion's level.
		capturePlane?.SetBlurLevel(1f);
		capturePlane?.UpdateStatus();
		base.motionManager.cs2Data.cs2Player.RenderEffectCapture(enable: false);
	}
}
