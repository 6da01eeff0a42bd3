/*
 * Represents a layer that composites through a linked CsVram, using four Unity objects: a base
 * holder for the transform, a render object for drawing and colour, a vram object, and a mask
 * object. SetVram and SetVramPosition attach a CsVram, move the vram object, size the mask and
 * record VramRect. Invalidate then reports a rectangle the size of VramRect to that vram.
 * UpdateStatus positions the base and render objects with Position and Anchor scaled by ScreenMag,
 * and invalidates when display changes. Raster settings and VramRect are saved, then reapplied in
 * OnAfterLoad. Child CsGraphic layers can be re-stacked by orderPriority once flagged through
 * ChangeLinkGraphic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;

namespace DalraDor;

public class CsPlane : CsPlaneBase
{
	/// <summary>
	/// Holds the last raster settings so they can be saved and reapplied after load; enable starts
	/// false.
	/// </summary>
	private class RasterParam
	{
		public bool enable;

		public bool horizontal;

		public float raster;

		public float cycle;

		public float speed;

		public RasterParam()
		{
			enable = false;
		}
	}

	/// <summary>
	/// Sorts ascending by orderPriority. Anything that is not a CsGraphic counts as null and sorts
	/// first. Example: priorities 5 and 2 give 3, so the first item goes after the second.
	/// </summary>
	private class CompareOrder : IComparer
	{
		public int Compare(object a, object b)
		{
			CsGraphic csGraphic = a as CsGraphic;
			CsGraphic csGraphic2 = b as CsGraphic;
			if (csGraphic == null && csGraphic2 == null)
			{
				return 0;
			}
			if (csGraphic == null)
			{
				return -1;
			}
			if (csGraphic2 == null)
			{
				return 1;
			}
			return csGraphic.orderPriority - csGraphic2.orderPriority;
		}
	}

	private const string strRasterEnable = "rasterEnable";

	private const string strRasterHorizontal = "rasterHorizontal";

	private const string strRasterRaster = "rasterRaster";

	private const string strRasterCycle = "rasterCycle";

	private const string strRasterSpeed = "rasterSpeed";

	private const string strVramRect = "vramRect";

	private RasterParam rasterParam = new RasterParam();

	/// <summary>
	/// Set by ChangeLinkGraphic and cleared by SortOrder once the children have been re-stacked.
	/// </summary>
	private bool sortOrder;

	/// <summary>
	/// True only when OnLoadData found a valid vramRect; OnAfterLoad uses it to decide whether to
	/// reapply the vram position.
	/// </summary>
	private bool readVram;

	public override Renderer Renderer => PlaneRenderGameObject?.MeshRenderer;

	public PlaneRenderGameObject PlaneRenderGameObject { get; protected set; }

	public PlaneVramGameObject PlaneVramGameObject { get; protected set; }

	public PlaneVramMaskGameObject PlaneVramMaskGameObject { get; protected set; }

	public CsVram linkVram { get; protected set; }

	public RectInt VramRect { get; protected set; }

	public CsPlane()
	{
		LayerType = LayerType.Plane;
		LayerId = new CsLayerId(this, -1);
		Initialize();
	}

	public override void Dispose()
	{
		if (!isDispose)
		{
			DestroyObject();
		}
		base.Dispose();
	}

	~CsPlane()
	{
		Dispose();
	}

	protected override void UpdateObjectName(string name)
	{
		PlaneRenderGameObject?.SetName();
		PlaneBaseGameObject?.SetName();
		PlaneVramGameObject?.SetName();
		PlaneVramMaskGameObject?.SetName();
	}

	protected virtual void Initialize()
	{
		BaseGameObject = new GameObject();
		PlaneBaseGameObject = BaseGameObject.AddComponent<PlaneBaseGameObject>();
		PlaneBaseGameObject.Initialize(this);
		GameObject gameObject = new GameObject();
		PlaneRenderGameObject = gameObject.AddComponent<PlaneRenderGameObject>();
		PlaneRenderGameObject.Initialize(this);
		gameObject = new GameObject();
		PlaneVramGameObject = gameObject.AddComponent<PlaneVramGameObject>();
		PlaneVramGameObject.Initialize(this);
		gameObject = new GameObject();
		PlaneVramMaskGameObject = gameObject.AddComponent<PlaneVramMaskGameObject>();
		PlaneVramMaskGameObject.Initialize(this);
	}

	/// <summary>
	/// The vram object's GameObject is destroyed explicitly after its Dispose. The render, base and
	/// mask components are only disposed, and BaseGameObject is destroyed last.
	/// </summary>
	protected virtual void DestroyObject()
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
		if (PlaneVramMaskGameObject != null)
		{
			PlaneVramMaskGameObject.Dispose();
			PlaneVramMaskGameObject = null;
		}
		if (PlaneVramGameObject != null)
		{
			PlaneVramGameObject.Dispose();
			UnityEngine.Object.Destroy(PlaneVramGameObject.gameObject);
			PlaneVramGameObject = null;
		}
		if (BaseGameObject != null)
		{
			UnityEngine.Object.Destroy(BaseGameObject);
			BaseGameObject = null;
		}
	}

	protected override void OnChangeParent(CsLayerBase parentLayer)
	{
		base.OnChangeParent(parentLayer);
		PlaneBaseGameObject.SetHierarchy();
	}

	public override bool SetMotion(string[] param)
	{
		return MotionPlayer.SetPlaneMotion(VisualStatusSet, param);
	}

	public override void UpdateStatus()
	{
		PlaneVisualStatus planeStatus = Status as PlaneVisualStatus;
		if (DisplayTarget == DisplayTargetType.LayerSet2D)
		{
			UpdatePosition2d(planeStatus);
		}
		else
		{
			UpdatePosition3d(planeStatus);
		}
		// Colour is pushed every update, unlike the image plane, which pushes it only when
		// GetUpdateColor reports a change.
		VisualStatusSet.GetUpdateColor(out var color);
		PlaneRenderGameObject?.SetColor(color);
		// A display change re-invalidates the linked vram region so it gets redrawn.
		if (VisualStatusSet.GetUpdateDisplay(out var _))
		{
			Invalidate();
		}
		base.UpdateStatus();
	}

	/// <summary>
	/// Marks each direct CsGraphic child for redraw; other child layer types are skipped.
	/// </summary>
	public void UpdateLinkGraphic()
	{
		foreach (CsLayerBase innerLayer in InnerLayers)
		{
			if (innerLayer is CsGraphic csGraphic)
			{
				csGraphic.Invalidate();
			}
		}
	}

	private void UpdatePosition2d(PlaneVisualStatus status)
	{
		Transform baseTransform = PlaneBaseGameObject.transform;
		Transform renderTransform = PlaneRenderGameObject.transform;
		Vector3 position = status.Position;
		// ScreenMag scales only x and y of Position, not Shift or z. Example: with ScreenMag 2,
		// (100, 50, 10) becomes (200, 100, 10) before the Y flip.
		position.x *= status.ScreenMag;
		position.y *= status.ScreenMag;
		Vector3 vector = position.FlipY() + status.Shift.FlipY();
		if (enableCorrectPosition)
		{
			Vector3 vector2 = SingletonClass<SystemData>.Instance.ScreenResolution / 2f;
			vector -= vector2.FlipY();
		}
		Vector3 vector3 = status.Rotate;
		Vector3 vector4 = status.Scale;
		if (LinkedRelativeStatus != null)
		{
			LinkedRelativeStatus.AddStatus(ref vector, ref vector3, ref vector4);
		}
		Quaternion quaternion = Quaternion.AngleAxis(vector3.x, Vector3.right);
		quaternion *= Quaternion.AngleAxis(vector3.y, Vector3.up);
		quaternion *= Quaternion.AngleAxis(vector3.z, Vector3.back);
		baseTransform.localPosition = vector;
		baseTransform.rotation = quaternion;
		baseTransform.localScale = vector4;
		// The anchor gets the same ScreenMag scaling, so it still lines up with the scaled
		// position.
		position = status.Anchor;
		position.x *= status.ScreenMag;
		position.y *= status.ScreenMag;
		renderTransform.localPosition = -position.FlipY();
		SetRenderingOrder(Priority);
	}

	private void UpdatePosition3d(PlaneVisualStatus status)
	{
		Transform transform = PlaneBaseGameObject.transform;
		Transform transform2 = PlaneRenderGameObject.transform;
		Vector3 position = status.Position;
		position.x *= status.ScreenMag;
		position.y *= status.ScreenMag;
		Vector3 vector = position.FlipY() + status.Shift.FlipY();
		Vector3 vector2 = status.Rotate;
		Vector3 vector3 = status.Scale;
		if (LinkedRelativeStatus != null)
		{
			LinkedRelativeStatus.AddStatus(ref vector, ref vector2, ref vector3);
		}
		Quaternion quaternion = Quaternion.AngleAxis(vector2.x, Vector3.right);
		quaternion *= Quaternion.AngleAxis(vector2.y, Vector3.up);
		quaternion *= Quaternion.AngleAxis(vector2.z, Vector3.back);
		transform.localPosition = vector;
		transform.rotation = quaternion;
		transform.localScale = vector3;
		position = status.Anchor;
		position.x *= status.ScreenMag;
		position.y *= status.ScreenMag;
		Vector3 localPosition = -position.FlipY();
		// Zeroing z leaves depth to the base transform, which SetOrderByPositionZ then orders by.
		localPosition.z = 0f;
		transform2.localPosition = localPosition;
		SetOrderByPositionZ();
	}

	public void SetVram(CsVram vram)
	{
		linkVram = vram;
		// Reapplies the current blendMode so the newly linked vram gets the matching background
		// colour.
		SetBlendMode(blendMode);
	}

	public void SetVram(CsVram vram, Vector2Int vramPosition, Vector2Int size)
	{
		// Linking comes first so that SetVramPosition's SetPlane call reaches the new vram.
		SetVram(vram);
		SetVramPosition(vramPosition, size);
		PlaneVramGameObject.SetHierarchy(vram);
	}

	public virtual void SetVramPosition(Vector2Int vramPosition, Vector2Int size)
	{
		// Moves the vram object to the Y-flipped vramPosition within its parent.
		TransformUtility.ChangeLocalPositionWithChildren(PlaneVramGameObject.transform, (Vector2)vramPosition.FlipY());
		linkVram?.SetPlane(this, vramPosition, size);
		PlaneVramMaskGameObject.SetSize(size);
		// This call still uses the old VramRect size; the second call, after the assignment, uses
		// the new one.
		Invalidate();
		VramRect = new RectInt(vramPosition, size);
		Invalidate();
	}

	public override void SetMask(string maskName)
	{
		base.SetMask(maskName);
		Texture2D texture2D = null;
		if (!string.IsNullOrEmpty(maskName))
		{
			// With a null or empty name, null is passed on, which clears the mask texture.
			texture2D = SingletonClass<FileManager>.Instance.ReadTexture2D("PLANEMASK", maskName, true);
		}
		PlaneRenderGameObject?.SetMaskTextrue(texture2D);
	}

	/// <summary>
	/// The rectangle sits at (0,0) in plane-local terms, not at the vram position. Example:
	/// VramRect (64, 32, 320, 240) sends (0, 0, 320, 240). With no linked vram nothing happens.
	/// </summary>
	public void Invalidate()
	{
		RectInt[] rects = new RectInt[1]
		{
			new RectInt(0, 0, VramRect.width, VramRect.height)
		};
		linkVram?.InvallidateVramRect(this, rects);
	}

	/// <summary>
	/// Empties the caller's list and refills it with the single full-plane rectangle, so the list's
	/// earlier contents are replaced.
	/// </summary>
	public void InvalidateVramRect(Vector3 graphicPos, IList<RectInt> srcRects)
	{
		srcRects.Clear();
		srcRects.Add(new RectInt(0, 0, VramRect.width, VramRect.height));
		linkVram?.InvallidateVramRect(this, srcRects);
	}

	public void ChangeLinkGraphic()
	{
		sortOrder = true;
	}

	public override void ClearPlane()
	{
		base.ClearPlane();
		rasterParam.enable = false;
		PlaneRenderGameObject?.Raster(enable: false, horizontal: false, 0f, 0f, 0f);
	}

	/// <summary>
	/// Children are copied to an array before sorting, so InnerLayers keeps its own order. Sibling
	/// indices count only CsGraphic entries, so non-graphic layers leave no gaps.
	/// </summary>
	private void SortOrder()
	{
		if (!sortOrder)
		{
			return;
		}
		if (InnerLayers.Count > 0)
		{
			CsLayerBase[] array = new CsLayerBase[InnerLayers.Count];
			InnerLayers.CopyTo(array);
			CompareOrder icmp = new CompareOrder();
			Array.Sort(array, icmp);
			int num = 0;
			CsLayerBase[] array2 = array;
			foreach (CsLayerBase csLayerBase in array2)
			{
				if (csLayerBase is CsGraphic csGraphic)
				{
					csGraphic.ChangeGameObjectSibling(num);
					num++;
				}
			}
		}
		sortOrder = false;
	}

	public override void TemporaryHide(bool hide)
	{
		base.TemporaryHide(hide);
		Invalidate();
	}

	/// <summary>
	/// The base records the mode first. Multiple and Inversion clear the vram to transparent white;
	/// every other mode clears it to transparent black.
	/// </summary>
	public override void SetBlendMode(BlendMode mode)
	{
		base.SetBlendMode(mode);
		if (PlaneRenderGameObject != null)
		{
			PlaneRenderGameObject.SetBlendMode(mode);
		}
		if (linkVram != null)
		{
			switch (mode)
			{
			case BlendMode.Normal:
				linkVram.SetBackgroundColor(new Color32(0, 0, 0, 0));
				break;
			case BlendMode.Multiple:
				linkVram.SetBackgroundColor(new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0));
				break;
			case BlendMode.Double:
				linkVram.SetBackgroundColor(new Color32(0, 0, 0, 0));
				break;
			case BlendMode.Inversion:
				linkVram.SetBackgroundColor(new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0));
				break;
			case BlendMode.Add1:
				linkVram.SetBackgroundColor(new Color32(0, 0, 0, 0));
				break;
			case BlendMode.Add2:
				linkVram.SetBackgroundColor(new Color32(0, 0, 0, 0));
				break;
			default:
				linkVram.SetBackgroundColor(new Color32(0, 0, 0, 0));
				break;
			}
		}
	}

	public void EnableSortingOrder(bool enable)
	{
		if (PlaneVramGameObject != null)
		{
			PlaneVramGameObject.EnableSortingOrder(enable);
		}
	}

	/// <summary>
	/// The parameters are stored even when there is no render object, so they are still saved and
	/// reapplied in OnAfterLoad.
	/// </summary>
	public void Raster(bool enable, bool horizontal = false, float raster = 0f, float cycle = 0f, float speed = 0f)
	{
		rasterParam.enable = enable;
		rasterParam.horizontal = horizontal;
		rasterParam.raster = raster;
		rasterParam.cycle = cycle;
		rasterParam.speed = speed;
		if (PlaneRenderGameObject != null)
		{
			PlaneRenderGameObject.Raster(enable, horizontal, raster, cycle, speed);
		}
	}

	/// <summary>
	/// Only raster, cycle and speed are stored; enable and horizontal keep their earlier values.
	/// </summary>
	public void RasterFade(float time, float raster, float cycle, float speed)
	{
		rasterParam.raster = raster;
		rasterParam.cycle = cycle;
		rasterParam.speed = speed;
		if (PlaneRenderGameObject != null)
		{
			PlaneRenderGameObject.RasterFade(time, raster, cycle, speed);
		}
	}

	/// <summary>
	/// Always turns clipping on for the given area; the base implementation is not called.
	/// </summary>
	public override void SetViewport(Rect area)
	{
		PlaneRenderGameObject?.SetClipping(enable: true, area);
	}

	public override void SetColorMode(CsGraphic.ColorMode mode)
	{
		base.SetColorMode(mode);
		PlaneRenderGameObject?.UpdateColorMode();
	}

	public override void OnSaveData(SaveBuffer saveBuffer)
	{
		base.OnSaveData(saveBuffer);
		saveBuffer.SetBool("rasterEnable", rasterParam.enable);
		saveBuffer.SetBool("rasterHorizontal", rasterParam.horizontal);
		saveBuffer.SetFloat("rasterRaster", rasterParam.raster);
		saveBuffer.SetFloat("rasterCycle", rasterParam.cycle);
		saveBuffer.SetFloat("rasterSpeed", rasterParam.speed);
		// Stored as xMin, yMin, width, height, which matches the order of the RectInt constructor
		// used in OnLoadData.
		saveBuffer.SetIntArray("vramRect", new int[4] { VramRect.xMin, VramRect.yMin, VramRect.width, VramRect.height });
	}

	public override bool OnLoadData(SaveBuffer saveBuffer)
	{
		bool result = base.OnLoadData(saveBuffer);
		rasterParam.enable = saveBuffer.GetBool("rasterEnable");
		rasterParam.horizontal = saveBuffer.GetBool("rasterHorizontal");
		rasterParam.raster = saveBuffer.GetFloat("rasterRaster");
		rasterParam.cycle = saveBuffer.GetFloat("rasterCycle");
		rasterParam.speed = saveBuffer.GetFloat("rasterSpeed");
		readVram = false;
		// A missing array or one with fewer than four values leaves VramRect unchanged and
		// readVram false.
		int[] intArray = saveBuffer.GetIntArray("vramRect");
		if (intArray != null && intArray.Length >= 4)
		{
			VramRect = new RectInt(intArray[0], intArray[1], intArray[2], intArray[3]);
			readVram = true;
		}
		return result;
	}

	public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
	{
		base.OnDebugData(saveBuffer, text);
		text.Add("[RasterParam]");
		text.Add("rasterEnable : " + saveBuffer.GetBool("rasterEnable"));
		text.Add("rasterHorizontal : " + saveBuffer.GetBool("rasterHorizontal"));
		text.Add("rasterRaster : " + saveBuffer.GetFloat("rasterRaster"));
		text.Add("rasterCycle : " + saveBuffer.GetFloat("rasterCycle"));
		text.Add("rasterSpeed : " + saveBuffer.GetFloat("rasterSpeed"));
	}

	public override List<string> GetSavePackKeys()
	{
		List<string> list = base.GetSavePackKeys();
		list.AddRange(new string[6] { "rasterEnable", "rasterHorizontal", "rasterRaster", "rasterCycle", "rasterSpeed", "vramRect" });
		return list;
	}

	public override bool OnAfterLoad()
	{
		bool result = base.OnAfterLoad();
		if (PlaneRenderGameObject != null)
		{
			// Replays the loaded raster state onto the render object, because OnLoadData only
			// stores the values.
			PlaneRenderGameObject.Raster(rasterParam.enable, rasterParam.horizontal, rasterParam.raster, rasterParam.cycle, rasterParam.speed);
		}
		if (readVram)
		{
			// The linked vram is reached only if one is already linked at this point; the vram
			// object and mask are still moved and sized.
			SetVramPosition(VramRect.position, VramRect.size);
		}
		return result;
	}
}
