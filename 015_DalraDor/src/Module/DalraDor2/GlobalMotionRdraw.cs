/*
 * Fades a captured screen image from opaque to transparent over a number of 60 fps frames. Start
 * reuses the manager's shared capture texture and plane, capturing only if no capture exists, and
 * shows the plane on the default 2D root layer. Update lowers the alpha each frame. At the end it
 * hides the plane and turns off the player's effect capture, leaving the manager to dispose the
 * motion.
 */
using DalraDor;
using DalraDor.Config;
using UnityEngine;

namespace DalraDor.Module.DalraDor2;

public class GlobalMotionRdraw : GlobalMotionBase
{
	private CsGraphicCaptureTexture captureTexture;

	private CsCapturePlane capturePlane;

	private float fadeFrame;

	private float fadeTime;

	private float passTime;

	public GlobalMotionRdraw(GlobalMotionManager manager)
		: base(manager)
	{
		SetFrame(30f);
		base.motionManager.cs2Data.cs2Player.isFadeEmote = false;
	}

	~GlobalMotionRdraw()
	{
	}

	public override void Dispose()
	{
		base.Dispose();
	}

	public void Start(float frame, float near)
	{
		SetFrame(frame);
		float z = base.motionManager.cs2Data.PlanePriorityToZ(near);
		captureTexture = base.motionManager.renderMotionCaptureTexture;
		// An existing capture is kept, so the image faded is the one taken before Start when there
		// is one.
		if (captureTexture.renderTexture == null)
		{
			captureTexture.Capture(z);
		}
		capturePlane = base.motionManager.renderMotionCapturePlane;
		capturePlane.SetTexture(CsCapturePlane.RenderMode.Rdraw, captureTexture);
		capturePlane.SetStatusDisplayImmediately(true);
		capturePlane.SetAlpha(1f);
		capturePlane.SetParentLayer(KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer);
		execMotion = true;
	}

	private void SetFrame(float frame)
	{
		if (SingletonClass<ConfigData>.Instance.Effect.SkipDrawEffect)
		{
			frame = 2f;
		}
		fadeFrame = frame;
		// At 60 frames per second, 30 frames gives 0.5 s; SkipDrawEffect shortens this to 2
		// frames.
		fadeTime = frame / 60f;
	}

	public override bool Update(float deltaTime)
	{
		if (execMotion)
		{
			if (firstUpdate)
			{
				// The first update adds no time, so the image starts fully opaque.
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
				capturePlane.UpdateStatus();
				base.motionManager.cs2Data.cs2Player.RenderEffectCapture(enable: false);
			}
			// Alpha is still written on the final frame, reaching 0 after the plane is already
			// hidden.
			float alpha = Mathf.Lerp(1f, 0f, passTime / fadeTime);
			capturePlane.SetAlpha(alpha);
		}
		return execMotion;
	}

	public override bool IsExecMotion()
	{
		return execMotion;
	}

	/// <summary>
	/// The null checks cover termination before Start has set the plane.
	/// </summary>
	public override void TerminateMotion()
	{
		execMotion = false;
		isDestroy = true;
		capturePlane?.SetStatusDisplay(false);
		capturePlane?.UpdateStatus();
		base.motionManager.cs2Data.cs2Player.RenderEffectCapture(enable: false);
	}
}
