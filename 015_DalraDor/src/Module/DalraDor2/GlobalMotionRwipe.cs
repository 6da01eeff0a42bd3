/*
 * Wipes a captured screen image away through a mask texture over a number of 60 fps frames. Start
 * loads the named mask from the "WIPE" group and hands the shared capture and the mask to the
 * plane in wipe mode, at level 0. Update raises the level from 0 to 2 over the fade time. Dispose
 * releases the mask in the way that matches how it was loaded.
 */
using DalraDor;
using DalraDor.Config;
using DalraDor.File;
using UnityEngine;

namespace DalraDor.Module.DalraDor2;

public class GlobalMotionRwipe : GlobalMotionBase
{
	private CsGraphicCaptureTexture captureTexture;

	private CsCapturePlane capturePlane;

	private float fadeFrame;

	private float fadeTime;

	private float passTime;

	private Texture2D wipeMask;

	/// <summary>
	/// When true, Dispose destroys the mask object; when false, it unloads it as a Resources asset.
	/// </summary>
	private bool destroyMask = true;

	public GlobalMotionRwipe(GlobalMotionManager manager)
		: base(manager)
	{
		SetFrame(30f);
		base.motionManager.cs2Data.cs2Player.isFadeEmote = false;
	}

	~GlobalMotionRwipe()
	{
	}

	public override void Dispose()
	{
		// base.Dispose runs TerminateMotion first, which hides the plane before the mask it uses
		// is released.
		base.Dispose();
		if (wipeMask != null)
		{
			if (destroyMask)
			{
				Object.Destroy(wipeMask);
			}
			else
			{
				Resources.UnloadAsset(wipeMask);
			}
			wipeMask = null;
		}
	}

	public void Start(float frame, float near, string maskname)
	{
		SetFrame(frame);
		float z = base.motionManager.cs2Data.PlanePriorityToZ(near);
		captureTexture = base.motionManager.renderMotionCaptureTexture;
		if (captureTexture.renderTexture == null)
		{
			captureTexture.Capture(z);
		}
		capturePlane = base.motionManager.renderMotionCapturePlane;
		capturePlane.SetStatusDisplayImmediately(true);
		// The mask is loaded on every Start and is released only in Dispose.
		wipeMask = LoadMask(maskname);
		capturePlane.SetTexture(CsCapturePlane.RenderMode.Rwipe, captureTexture, wipeMask);
		capturePlane.SetLevel(0f);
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
		fadeTime = frame / 60f;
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
			// Halfway through the fade the level is 1, and it reaches 2 at the end.
			float level = Mathf.Lerp(0f, 2f, passTime / fadeTime);
			capturePlane.SetLevel(level);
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
		capturePlane?.UpdateStatus();
		base.motionManager.cs2Data.cs2Player.RenderEffectCapture(enable: false);
	}

	private Texture2D LoadMask(string name)
	{
		Package.PackageType packageType;
		Texture2D result = SingletonClass<FileManager>.Instance.ReadTexture2D("WIPE", name, out packageType);
		// Only a Resources mask that is not in RGBA32 format is unloaded instead of destroyed.
		if (packageType == Package.PackageType.Resources && result.format != TextureFormat.RGBA32)
		{
			destroyMask = false;
		}
		return result;
	}
}
