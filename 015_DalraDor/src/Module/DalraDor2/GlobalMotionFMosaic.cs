/*
 * Fades out a captured screen image over a number of 60 fps frames. Start takes the manager's
 * shared capture texture and plane, capturing the screen first if no capture exists yet. Each
 * Update lowers the alpha from 1 to 0 while moving the blur or mosaic level from 1 toward the
 * given size. When time runs out, Update hides the plane, resets its scale and turns off the
 * player's effect capture.
 */
using DalraDor;
using DalraDor.Config;
using UnityEngine;

namespace DalraDor.Module.DalraDor2;

public class GlobalMotionFMosaic : GlobalMotionBase
{
	private CsGraphicCaptureTexture captureTexture;

	private CsCapturePlane capturePlane;

	private float fadeFrame;

	private float fadeTime;

	private float passTime;

	private float blurSize;

	private CsCapturePlane.RenderMode renderMode;

	public GlobalMotionFMosaic(GlobalMotionManager manager)
		: base(manager)
	{
		// The default is 30 frames, or 0.5 s, until Start replaces it.
		SetFrame(30f);
		base.motionManager.cs2Data.cs2Player.isFadeEmote = false;
	}

	~GlobalMotionFMosaic()
	{
	}

	public override void Dispose()
	{
		base.Dispose();
	}

	public void Start(float frame, float size, int mode, float near)
	{
		SetFrame(frame);
		float z = base.motionManager.cs2Data.PlanePriorityToZ(near);
		captureTexture = base.motionManager.renderMotionCaptureTexture;
		// A capture that already exists is reused, so a capture taken earlier is kept rather than
		// replaced.
		if (captureTexture.renderTexture == null)
		{
			captureTexture.Capture(z);
		}
		capturePlane = base.motionManager.renderMotionCapturePlane;
		capturePlane.SetStatusDisplayImmediately(true);
		// Mode 0 selects mosaic; every other value selects blur.
		if (mode == 0)
		{
			renderMode = CsCapturePlane.RenderMode.RfmosMosaic;
		}
		else
		{
			renderMode = CsCapturePlane.RenderMode.RfmosBlur;
		}
		capturePlane.SetTexture(renderMode, captureTexture);
		float num = 1f;
		if (renderMode == CsCapturePlane.RenderMode.RfmosMosaic)
		{
			// In mosaic mode the level passed on is the screen width divided by the rounded size.
			// At the starting size 1 on a 1920-wide screen, this gives 1920.
			num = (float)SingletonClass<SystemData>.Instance.ScreenResolution.x / Mathf.Round(num);
		}
		capturePlane.SetBlurLevel(num);
		capturePlane.SetAlpha(1f);
		capturePlane.SetParentLayer(KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer);
		blurSize = size;
		execMotion = true;
	}

	private void SetFrame(float frame)
	{
		if (SingletonClass<ConfigData>.Instance.Effect.SkipDrawEffect)
		{
			frame = 2f;
		}
		fadeFrame = frame;
		// Frames are counted at 60 per second, so 30 frames gives 0.5 s. SkipDrawEffect forces 2
		// frames, about 0.033 s.
		fadeTime = frame / 60f;
	}

	public override bool Update(float deltaTime)
	{
		if (execMotion)
		{
			if (firstUpdate)
			{
				// The first update adds no time, so the first frame shows the starting state even
				// after a long frame.
				deltaTime = 0f;
				firstUpdate = false;
			}
			passTime += deltaTime;
			if (passTime >= fadeTime)
			{
				passTime = fadeTime;
				execMotion = false;
				isDestroy = true;
				capturePlane.SetStatusDisplay(false);
			}
			float alpha = Mathf.Lerp(1f, 0f, passTime / fadeTime);
			capturePlane.SetAlpha(alpha);
			// With size 40 on a 1920-wide mosaic, the final level is 1920 / 40 = 48.
			float num = Mathf.Lerp(1f, blurSize, passTime / fadeTime);
			if (renderMode == CsCapturePlane.RenderMode.RfmosMosaic)
			{
				num = (float)SingletonClass<SystemData>.Instance.ScreenResolution.x / Mathf.Round(num);
			}
			capturePlane.SetBlurLevel(num);
			if (renderMode == CsCapturePlane.RenderMode.RfmosMosaic)
			{
				// Only mosaic mode grows the plane, from scale 1 to 1.05.
				float num2 = Mathf.Lerp(1f, 1.05f, passTime / fadeTime);
				capturePlane.Status.Scale = new Vector3(num2, num2, 1f);
			}
			// Finishing restores scale 1 after the lerped values above were applied, so the shared
			// plane is left unscaled for the next motion.
			if (!execMotion)
			{
				capturePlane.Status.Scale = new Vector3(1f, 1f, 1f);
				capturePlane.UpdateStatus();
				base.motionManager.cs2Data.cs2Player.RenderEffectCapture(enable: false);
			}
		}
		return execMotion;
	}

	public override bool IsExecMotion()
	{
		return execMotion;
	}

	/// <summary>
	/// Plane cleanup is skipped when Start never ran, but effect capture is still switched off.
	/// </summary>
	public override void TerminateMotion()
	{
		execMotion = false;
		isDestroy = true;
		if (capturePlane != null)
		{
			capturePlane.SetStatusDisplay(false);
			capturePlane.Status.Scale = new Vector3(1f, 1f, 1f);
			capturePlane.UpdateStatus();
		}
		base.motionManager.cs2Data.cs2Player.RenderEffectCapture(enable: false);
	}
}
