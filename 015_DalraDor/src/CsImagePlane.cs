/*
 * Represents a layer that shows a single loaded image, built from two Unity objects: a base object
 * that takes position, rotation and scale, and an image object offset inside it by the anchor.
 * ReadFile loads the picture either by name or from an AtxImage, and records the source.
 * UpdateStatus reads the PlaneVisualStatus and chooses the 2D or 3D transform path from
 * DisplayTarget, then passes any colour change to the image. Saving stores only the lowercased
 * Filename on top of the base keys, and loading does not reload the picture itself.
 */
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;

namespace DalraDor;

public class CsImagePlane : CsPlaneBase
{
	private const string strFilename = "filename";

	private AtxImage atxImage;

	public override Renderer Renderer => PlaneImageGameObject?.MeshRenderer;

	public string Filename { get; private set; } = "";

	public PlaneAtxImageGameObject PlaneImageGameObject { get; protected set; }

	public int ImageID { get; private set; }

	public CsImagePlane()
	{
		LayerType = LayerType.ImagePlane;
		LayerId = new CsLayerId(this, -1);
		// Starts false, so UpdatePosition2d skips subtracting half the screen resolution unless
		// this is set true later.
		enableCorrectPosition = false;
		Initialize();
	}

	/// <summary>
	/// DestroyObject runs only while isDispose is false, which guards the finalizer path and
	/// repeated calls; base.Dispose runs in every case.
	/// </summary>
	public override void Dispose()
	{
		if (!isDispose)
		{
			DestroyObject();
		}
		base.Dispose();
	}

	~CsImagePlane()
	{
		Dispose();
	}

	/// <summary>
	/// The name argument is ignored; both components refresh their own names.
	/// </summary>
	protected override void UpdateObjectName(string name)
	{
		PlaneImageGameObject?.SetName();
		PlaneBaseGameObject?.SetName();
	}

	/// <summary>
	/// Virtual and called from the constructor, so an override runs before any derived constructor
	/// body has executed.
	/// </summary>
	protected virtual void Initialize()
	{
		BaseGameObject = new GameObject();
		PlaneBaseGameObject = BaseGameObject.AddComponent<PlaneBaseGameObject>();
		PlaneBaseGameObject.Initialize(this);
		GameObject gameObject = new GameObject();
		PlaneImageGameObject = gameObject.AddComponent<PlaneAtxImageGameObject>();
		PlaneImageGameObject.Initialize(this);
	}

	/// <summary>
	/// The image component is disposed before the base. Each property is nulled so the
	/// null-conditional calls elsewhere skip it afterwards.
	/// </summary>
	protected virtual void DestroyObject()
	{
		if (PlaneImageGameObject != null)
		{
			PlaneImageGameObject.Dispose();
			PlaneImageGameObject = null;
		}
		if (PlaneBaseGameObject != null)
		{
			PlaneBaseGameObject.Dispose();
			PlaneBaseGameObject = null;
		}
		if (BaseGameObject != null)
		{
			Object.Destroy(BaseGameObject);
			BaseGameObject = null;
		}
	}

	protected override void OnChangeParent(CsLayerBase parentLayer)
	{
		// The base updates the parent first, so SetHierarchy sees the new parent.
		base.OnChangeParent(parentLayer);
		PlaneBaseGameObject.SetHierarchy();
	}

	/// <summary>
	/// Returns false with no change when there is no image object or the name is null. The name is
	/// lowercased, so "BG01" and "bg01" both record "bg01". On success ImageID becomes -1 and
	/// atxImage is cleared, so GetCanvasSize then returns zero. On failure the previous Filename
	/// stays.
	/// </summary>
	public bool ReadFile(string dif)
	{
		if (PlaneImageGameObject == null)
		{
			return false;
		}
		if (dif == null)
		{
			return false;
		}
		dif = dif.ToLower();
		GraphicVisualStatusSet graphicVisualStatusSet = VisualStatusSet as GraphicVisualStatusSet;
		bool flag = PlaneImageGameObject.LoadImage(dif, graphicVisualStatusSet.Attribute);
		if (flag)
		{
			Filename = dif;
			ImageID = -1;
			atxImage = null;
		}
		return flag;
	}

	/// <summary>
	/// Unlike the name overload, a failed load shows an error box and still records filename, id
	/// and atx.
	/// </summary>
	public bool ReadFile(AtxImage atx, string filename, int id = -1)
	{
		if (PlaneImageGameObject == null)
		{
			return false;
		}
		filename = filename.ToLower();
		bool flag = PlaneImageGameObject.LoadImage(atx, filename, id);
		if (!flag)
		{
			SingletonClass<DevelopManager>.Instance.MessageBox("Error", "FileOpenError : " + filename);
		}
		Filename = filename;
		ImageID = id;
		atxImage = atx;
		return flag;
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
		if (VisualStatusSet.GetUpdateColor(out var color))
		{
			PlaneImageGameObject?.SetColor(color);
		}
		VisualStatusSet.GetUpdateDisplay(out var _);
		base.UpdateStatus();
	}

	/// <summary>
	/// Rotation is composed as X, then Y, then Z around Vector3.back, so a positive z angle turns
	/// opposite to a rotation around Vector3.forward. The linked relative status, when present,
	/// adds onto position, rotation and scale before they are applied.
	/// </summary>
	private void UpdatePosition2d(PlaneVisualStatus status)
	{
		Transform baseTransform = PlaneBaseGameObject.transform;
		Transform imageTransform = PlaneImageGameObject.transform;
		Vector3 vector = status.Position.FlipY() + status.Shift.FlipY();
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
		// The negated anchor shifts the image inside the base, so the anchor point, not the image
		// origin, sits at the base position.
		imageTransform.localPosition = -status.Anchor.FlipY();
		SetRenderingOrder(Priority);
	}

	/// <summary>
	/// Same as the 2D path but without the screen-centre correction. Draw order comes from position
	/// z instead of Priority.
	/// </summary>
	private void UpdatePosition3d(PlaneVisualStatus status)
	{
		Transform transform = PlaneBaseGameObject.transform;
		Transform transform2 = PlaneImageGameObject.transform;
		Vector3 vector = status.Position.FlipY() + status.Shift.FlipY();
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
		Vector3 localPosition = -status.Anchor.FlipY();
		// Zeroing z keeps depth ordering dependent only on the base transform's z.
		localPosition.z = 0f;
		transform2.localPosition = localPosition;
		SetOrderByPositionZ();
	}

	/// <summary>
	/// Returns a non-zero size only after the AtxImage overload of ReadFile.
	/// </summary>
	public Vector2Int GetCanvasSize()
	{
		if (atxImage == null)
		{
			return Vector2Int.zero;
		}
		LayoutInfo.CanvasInfo canvasInfo = atxImage.GetCanvasInfo();
		return new Vector2Int(canvasInfo.Width, canvasInfo.Height);
	}

	public override void ClearPlane()
	{
		base.ClearPlane();
		PlaneImageGameObject?.ClearObject();
	}

	public override void TemporaryHide(bool hide)
	{
		base.TemporaryHide(hide);
	}

	public override void OnSaveData(SaveBuffer saveBuffer)
	{
		base.OnSaveData(saveBuffer);
		saveBuffer.SetString("filename", Filename);
	}

	public override bool OnLoadData(SaveBuffer saveBuffer)
	{
		bool result = base.OnLoadData(saveBuffer);
		// Only Filename is restored; ImageID and atxImage stay as they were.
		Filename = saveBuffer.GetString("filename");
		return result;
	}

	public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
	{
		base.OnDebugData(saveBuffer, text);
		text.Add("filename : " + saveBuffer.GetString("filename"));
	}

	public override List<string> GetSavePackKeys()
	{
		List<string> list = base.GetSavePackKeys();
		// Must list the same key that OnSaveData writes.
		list.AddRange(new string[1] { "filename" });
		return list;
	}

	public override bool OnAfterLoad()
	{
		bool result = base.OnAfterLoad();
		return result;
	}
}
