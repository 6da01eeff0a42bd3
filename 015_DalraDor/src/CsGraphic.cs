/*
 * Keeps a graphic layer's image request (file name, colour box and load flags) in a
 * GraphicVisualStatusSet and turns it into a Unity GameObject hierarchy on each update. Callers
 * queue work through the SetStatus methods, which set IsLoaded or IsCreated. UpdateStatus then
 * runs UpdateImage, which consumes those flags, calls the virtual ReadFileWithAnimation, ReadFile
 * or CreateColorBox, and places the transforms by a 2D or 3D path. The graphic hangs either under
 * a plane, whose VRAM rectangles it invalidates before and after changes, or under a layer of the
 * default 2D or 3D layer set. Its target, file and settings go into a save buffer, and the target
 * is reapplied in OnAfterLoad.
 */
using System.Collections.Generic;
using UnityEngine;


namespace DalraDor
{
	public class CsGraphic : CsLayerBase, IKeyName
	{
		public bool IsTarget3D { get; private set; }

		/// <summary>
		/// Plane currently used as parent while DisplayTarget is Plane; UnlinkPlane clears it when
		/// the graphic moves to a layer set, and MakeClone copies the reference.
		/// </summary>
		private CsPlaneBase linkPlane = null;
		/// <summary>
		/// After OnLoadData this holds the saved target key, which OnAfterLoad hands to
		/// TargetModeFromSaveKey.
		/// </summary>
		private string linkPlaneName = null;
		/// <summary>
		/// Set by PresetLinkPlane and used once by the parameterless SetLinkPlane; any
		/// SetLinkPlane(string) call also clears it.
		/// </summary>
		private string preLinkPlaneKey = null;
		/// <summary>
		/// Key that ResetLinkPlane links to; ClearGraphic calls ResetLinkPlane while the target is
		/// a plane.
		/// </summary>
		protected string defaultLinkPlane = null;

		public GraphicBaseGameObject GraphicBaseGameObject { get; private set; }
		public GameObject GraphicImageGameObject { get; protected set; } = null;

		/// <summary>
		/// Stored rendering order. SetTemporarilyRenderingOrder leaves it alone, so
		/// ResetRenderingOrder can restore it after depth-based ordering.
		/// </summary>
		public int orderPriority { get; protected set; } = 0;
		
		public int referenceId { get; set; } = -1;

		/// <summary>
		/// Reads and writes go through the status set; when that set is not a
		/// GraphicVisualStatusSet, the getter returns null and the setter drops the value.
		/// </summary>
		public string FileName
		{
			get
			{
				string fileName = null;
				if (VisualStatusSet is Status.GraphicVisualStatusSet graphicStatus)
				{
					fileName = graphicStatus.FileName;
				}
				return fileName;
			}

			protected set
			{
				if (VisualStatusSet is Status.GraphicVisualStatusSet graphicStatus)
				{
					graphicStatus.FileName = value;
				}
			}
		}

		public DisplayTargetType DisplayTarget { get; protected set; } = DisplayTargetType.Plane;

		protected ColorMode colorMode = CsGraphic.ColorMode.Normal;
		protected float blurLevel = 1.0f;

		private Dictionary<int, AttributeInfo> Attribute = null;
		/// <summary>
		/// When true, UpdateImage returns success at once and leaves pending load or create flags
		/// untouched, while positions still update.
		/// </summary>
		public bool stayUpdate = false;
		public bool enableAutoTone = true;
		/// <summary>
		/// Captured on the thread that builds the graphic; when that thread has no synchronization
		/// context this is null and the finalizer posts nothing.
		/// </summary>
		protected readonly System.Threading.SynchronizationContext mainContext = System.Threading.SynchronizationContext.Current;

		/// <summary>
		/// The status set is created before Initialize runs, because Initialize writes
		/// newVisualStatus.Tone and binds the new game object to this graphic.
		/// </summary>
		public CsGraphic()
		{
			LayerType = global::DalraDor.LayerType.Graphic;
			VisualStatusSet = new Status.GraphicVisualStatusSet();
			LayerId = new CsLayerId(this, -1);
			Initialize();
		}

		/// <summary>
		/// DestroyObject runs only on the first call, but base.Dispose runs on every call.
		/// </summary>
		public override void Dispose()
		{
			if (!isDispose)
			{
				DestroyObject();
			}
			base.Dispose();
		}

		/// <summary>
		/// The finalizer hands Dispose, which destroys Unity objects, to the main thread that made
		/// the graphic; the isDispose check keeps a second call from destroying them again.
		/// </summary>
		~CsGraphic()
		{
			if (isDispose == false && mainContext != null)
			{
				mainContext.Post(_ => Dispose(), null);
			}
		}

		/// <summary>
		/// Keeps the key, layer name, game object name and status name in step; the
		/// null-conditional call lets this run after the game object has been destroyed.
		/// </summary>
		public void UpdateKeyName(string keyName)
		{
			KeyName = keyName;
			LayerName = keyName;
			GraphicBaseGameObject?.SetName();
			VisualStatusSet.Name = keyName;
		}

		/// <summary>
		/// Virtual so that derived graphics can extend setup. It creates the root GameObject and
		/// adds the GraphicBaseGameObject component that the transform updates move.
		/// </summary>
		protected virtual void Initialize()
		{
			BaseGameObject = new GameObject();
			GraphicBaseGameObject = BaseGameObject.AddComponent<GraphicBaseGameObject>();
			GraphicBaseGameObject.Initialize(this);

			newVisualStatus.Tone = Color.white;
			enableAutoTone = true;
		}

		/// <summary>
		/// Exceptions from destroying the base object are swallowed so that the component below is
		/// still disposed. Object.Destroy takes effect at the end of the frame, so the component
		/// reference is still usable here.
		/// </summary>
		private void DestroyObject()
		{
			try
			{
				if (BaseGameObject != null)
				{
					Object.Destroy(BaseGameObject);
					BaseGameObject = null;
				}
			}
			catch
			{
			}

			if (GraphicBaseGameObject != null)
			{
				GraphicBaseGameObject.Dispose();
				Object.Destroy(GraphicBaseGameObject);
				GraphicBaseGameObject = null;
			}

			enableAutoTone = true;
		}

		/// <summary>
		/// The hierarchy is reset after base updates the parent, so the game object follows the new
		/// parent layer.
		/// </summary>
		protected override void OnChangeParent(CsLayerBase parentLayer)
		{
			base.OnChangeParent(parentLayer);
			GraphicBaseGameObject.SetHierarchy();
		}

		protected virtual void OnChangeTargetLayer()
		{
		}

		protected virtual void OnChangeTargetPlane()
		{
		}

		/// <summary>
		/// Each motion is retargeted to this graphic's status set before base stores the list, so
		/// the motions animate this layer.
		/// </summary>
		public override void InsertMotionList(List<Motion.CsMotion> list)
		{
			foreach (var motion in list)
			{
				motion.ChangeTargetStatus(VisualStatusSet);
			}

			base.InsertMotionList(list);
		}

		/// <summary>
		/// Invalidates the old area if it was shown, then clears motions, status and load flags, so
		/// UpdateImage does nothing until a new request arrives. A plane-bound graphic returns to
		/// its default link plane, and blur and colour mode go back to their defaults.
		/// </summary>
		public virtual void ClearGraphic()
		{
			var old_status = (Status.CommonVisualStatus)oldVisualStatus as Status.GraphicVisualStatus;
			var new_status = (Status.CommonVisualStatus)newVisualStatus as Status.GraphicVisualStatus;

			if (old_status.IsDisplay)
			{
				Invalidate(oldVisualStatus);
			}
			// The tones are saved before the clear and written back after it, so the tint survives
			// a clear.
			var toneOld = old_status.Tone;
			var toneNew = new_status.Tone;


			ClearMotion();
			ClearStatus();

			if (VisualStatusSet is Status.GraphicVisualStatusSet graphicSet)
			{
				graphicSet.FileName = "";
				graphicSet.IsCreated = false;
				graphicSet.IsLoaded = false;
				graphicSet.IsManualUpdate = false;
			}

			old_status.Tone = toneOld;
			new_status.Tone = toneNew;

			if (DisplayTarget == DisplayTargetType.Plane)
			{
				ResetLinkPlane();
			}
			blurLevel = 1.0f;
			colorMode = CsGraphic.ColorMode.Normal;
		}

		public override void ClearStatus()
		{
			ClearMotion();
			VisualStatusSet.Clear();
		}

		public string GetFilename()
		{
			string filename = null;
			if (VisualStatusSet is Status.GraphicVisualStatusSet graphicSet)
			{
				filename = graphicSet.FileName;
			}
			return filename;
		}

		public void SetStatusLoaded(bool value)
		{
			if (VisualStatusSet is Status.GraphicVisualStatusSet graphicSet)
			{
				graphicSet.IsLoaded = value;
			}
		}

		/// <summary>
		/// Queues a file load: IsLoaded is set and IsCreated cleared, so the next UpdateImage takes
		/// the load branch.
		/// </summary>
		public void SetStatusFileName(string fileName, ImageFlipAttribute attribute)
		{
			if (VisualStatusSet is Status.GraphicVisualStatusSet graphicSet)
			{
				graphicSet.FileName = fileName;
				graphicSet.IsLoaded = true;
				graphicSet.Attribute = attribute;
				graphicSet.IsCreated = false;
				graphicSet.IsManualUpdate = true;
			}
		}

		/// <summary>
		/// Queues a colour box; IsLoaded is cleared because UpdateImage tests IsLoaded first and
		/// would otherwise try to load the file.
		/// </summary>
		public void SetStatusColorBox(Color32 color, Vector2 size)
		{
			if (VisualStatusSet is Status.GraphicVisualStatusSet graphicSet)
			{
				graphicSet.Color = color;
				graphicSet.BoxSize = size;
				graphicSet.IsCreated = true;
				graphicSet.IsLoaded = false;
			}
		}

		public void SetStatusAttribute(ImageFlipAttribute attribute)
		{
			if (VisualStatusSet is Status.GraphicVisualStatusSet graphicSet)
			{
				graphicSet.Attribute = attribute;
			}
		}

		/// <summary>
		/// Queues the current file to load again; does nothing when no file name is set.
		/// </summary>
		public virtual void ReloadFile()
		{
			if (VisualStatusSet is Status.GraphicVisualStatusSet graphicSet && !string.IsNullOrEmpty(graphicSet.FileName))
			{
				graphicSet.IsLoaded = true;
				graphicSet.IsCreated = false;
			}
		}

		public override bool SetMotion(string[] param)
		{
			return MotionPlayer.SetGraphicMotion(VisualStatusSet, param);
		}

		public override bool InsertTopMotion(string[] param)
		{
			return MotionPlayer.InsertTopGraphicMotion(VisualStatusSet, param);
		}

		/// <summary>
		/// Returns true when there is nothing to do or the image was built, and false when the set
		/// is missing or building failed; UpdateStatus moves transforms only on true. Both flags
		/// are cleared before the attempt, so a failed load is not retried on every update.
		/// </summary>
		private bool UpdateImage(Status.GraphicVisualStatus status)
		{
			if (stayUpdate) return true;
			if (VisualStatusSet is not Status.GraphicVisualStatusSet graphicSet) return false;
			if (!graphicSet.IsLoaded && !graphicSet.IsCreated) return true;

			// The old area is invalidated before the image changes, so the plane redraws where the
			// old image was.
			Invalidate(oldVisualStatus);

			var isLoadOrderd = graphicSet.IsLoaded;
			var isCreateOrderd = graphicSet.IsCreated;
			graphicSet.IsLoaded = false;
			graphicSet.IsCreated = false;

			if (isLoadOrderd)
			{
				if (!string.IsNullOrEmpty(graphicSet.FileName))
				{
					if (ReadFileWithAnimation(null, graphicSet.FileName))
					{
						Invalidate(newVisualStatus);
						// After a successful build, the new area is invalidated and the set is
						// forced to update, so the new image is refreshed.
						VisualStatusSet.ForcedUpdate();
						return true;
					}
					else
					{
						// Fallback when the animated load fails: for a name such as "a_b",
						// ReadFile is tried once with "a,b".
						if (graphicSet.FileName.Contains("_"))
						{
							var filename = graphicSet.FileName.Replace('_', ',');
							if (ReadFile(filename))
							{
								Invalidate(newVisualStatus);
								VisualStatusSet.ForcedUpdate();
								return true;
							}
						}
					}
				}
			}
			else if (isCreateOrderd)
			{
				if (CreateColorBox(graphicSet.Color, graphicSet.BoxSize))
				{
					Invalidate(newVisualStatus);
					VisualStatusSet.ForcedUpdate();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Nothing happens after disposal. Position updates depend on UpdateImage, but
		/// base.UpdateStatus runs even when building the image failed.
		/// </summary>
		public override void UpdateStatus()
		{
			var isForcedUpdate = VisualStatusSet.IsForcedUpdate;

			if (isDispose) return;
			if (VisualStatusSet is not Status.GraphicVisualStatusSet graphicSet) return;

			if (UpdateImage(graphicSet.newGraphicStatus))
			{
				if (IsTarget3D)
				{
					UpdatePosition3D(graphicSet);
				}
				else
				{
					UpdatePosition2D(graphicSet);
				}
			}

			base.UpdateStatus();
		}

		private void UpdatePosition2D(Status.GraphicVisualStatusSet status)
		{
			// The non-short-circuit | makes every GetUpdate call run and fill its out value, even
			// after an earlier call has already reported a change.
			var isChange =
				status.GetUpdateAnchor(out var anchor) |
				status.GetUpdateShift(out var shift) |
				status.GetUpdatePosition(out var position) |
				status.GetUpdateScale(out var scale) |
				status.GetUpdateRotate(out var rotate) |
				status.GetUpdateDisplay(out var _) |
				status.IsUpdate;

			if (!isChange) return;

			Invalidate(oldVisualStatus);
			Invalidate(newVisualStatus);

			if (GraphicBaseGameObject != null)
			{
				var trans = GraphicBaseGameObject.transform;

				// Position is scaled by ScreenMag before flipping and adding shift; for example
				// (100, 50) with ScreenMag 2 becomes (200, 100) before the flip.
				var localPosition = position;
				localPosition.x *= status.Now.ScreenMag;
				localPosition.y *= status.Now.ScreenMag;
				localPosition = localPosition.FlipY() + shift.FlipY();
				localPosition.z = anchor.z;

				// Anchor z sets both depth and order: z 20 gives order 480, z 0 gives 500.
				SetRenderingOrder(500 - (int)anchor.z);
				trans.localPosition = localPosition;
				trans.localScale = scale;
				trans.localEulerAngles = rotate;
			}

			// The image child is offset by the negative anchor with z dropped, which moves the
			// anchor point onto its parent's origin.
			if (GraphicImageGameObject != null)
			{
				var trans = GraphicImageGameObject.transform;
				anchor.z = 0.0f;
				trans.localPosition = -anchor.FlipY();
			}
		}

		/// <summary>
		/// Unlike the 2D path, this path applies no ScreenMag scaling and invalidates no VRAM; the
		/// order comes from the summed z depth.
		/// </summary>
		private void UpdatePosition3D(Status.GraphicVisualStatusSet status)
		{
			var isChange =
				status.GetUpdateAnchor(out var anchor) |
				status.GetUpdateShift(out var shift) |
				status.GetUpdatePosition(out var position) |
				status.GetUpdateScale(out var scale) |
				status.GetUpdateRotate(out var rotate) |
				status.GetUpdateDisplay(out var _) |
				status.IsUpdate;

			if (!isChange) return;

			if (GraphicBaseGameObject != null)
			{
				var trans = GraphicBaseGameObject.transform;

				var localPosition = position.FlipY();

				trans.localPosition = localPosition;
				trans.localScale = scale;
				trans.localEulerAngles = rotate;

				SetOrderByPositionZ();
			}

			if (GraphicImageGameObject != null)
			{
				var trans = GraphicImageGameObject.transform;
				anchor.z = 0.0f;
				trans.localPosition = -anchor.FlipY();
			}
		}

		/// <summary>
		/// Works only when the parent is a CsPlane. It clears the status isUpdateVram flag and
		/// moves each rectangle by the truncated position: position (10.7, 5) with rect (2, 3, 4,
		/// 6) gives (12, 8, 4, 6).
		/// </summary>
		private void InvalidateVramRect(List<RectInt> srcRects)
		{
			if (ParentLayer is not CsPlane plane) return;
			if (Status is not Status.GraphicVisualStatus visualStatus) return;

			var display = visualStatus.IsDisplay;
			bool isUpdateVram = visualStatus.isUpdateVram;
			visualStatus.isUpdateVram = false;

			var parentPlane_pos = visualStatus.Position;
			var vtx = (int)visualStatus.Position.x;
			var vty = (int)visualStatus.Position.y;

			var newRects = new List<RectInt>();
			foreach (var rects in srcRects)
			{
				var x1 = vtx + rects.xMin;
				var y1 = vty + rects.yMin;
				var x2 = vtx + rects.xMax;
				var y2 = vty + rects.yMax;
				newRects.Add(new RectInt(x1, y1, (x2 - x1), (y2 - y1)));
			}

			if (newRects.Count > 0)
			{
				plane?.InvalidateVramRect(parentPlane_pos, newRects);
			}
		}

		/// <summary>
		/// Only a displayed graphic status marks plane areas dirty; any other status does nothing.
		/// </summary>
		public virtual void Invalidate(Status.CommonVisualStatus visualStatus)
		{
			if (visualStatus is Status.GraphicVisualStatus graphicStatus)
			{
				if (graphicStatus.IsDisplay)
				{
					InvalidateVramRect(graphicStatus.RectangleList);
				}
			}
		}

		public void Invalidate()
		{
			Invalidate(newVisualStatus);
		}

		public virtual bool ShowMask(bool show)
		{
			return false;
		}
	
		/// <summary>
		/// Uses the layer named by this graphic's key name type, or the root layer when no such
		/// layer exists.
		/// </summary>
		public void SetTargetLayer3D()
		{
			var keyword = GetKeyNameType();
			var layerSet = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual3DLayerSet;
			var targeLayer = layerSet.GetNamedLayer(keyword) ?? layerSet.RootLayer;
			
			SetTarget3D();
			SetLinkLayer(targeLayer, DisplayTargetType.LayerSet3D);
		}

		public void SetTargetLayer2D()
		{
			var layer = KeyManager<LayerSetManager, CsLayerSet>.Instance.DefaultVisual2DLayerSet.RootLayer;
			SetTarget2D();
			SetLinkLayer(layer, DisplayTargetType.LayerSet2D);
		}

		/// <summary>
		/// A null layer fails, and the current parent counts as success with no change. The plane
		/// is unlinked first so its old area is invalidated, and OnChangeTargetLayer fires only
		/// when the target type changes.
		/// </summary>
		public virtual bool SetLinkLayer(CsLayer layer, DisplayTargetType newDisplayTarget)
		{
			if (layer == null) return false;
			if (ParentLayer == layer) return true;
			UnlinkPlane();
			SetParentLayer(layer);
			var isChange = DisplayTarget != newDisplayTarget;
			DisplayTarget = newDisplayTarget;
			if (isChange)
				OnChangeTargetLayer();
			return true;
		}


		private void UnlinkPlane()
		{
			if (linkPlane != null)
			{
				Invalidate(oldVisualStatus);
			}
			linkPlane = null;
			linkPlaneName = "";
		}

		protected void SetTarget3D()
		{
			IsTarget3D = true;
			VisualStatusSet.IsPosition3D = true;
		}

		/// <summary>
		/// Reapplies the stored priority, which replaces any depth-based order left from 3D mode.
		/// </summary>
		protected void SetTarget2D()
		{
			IsTarget3D = false;
			VisualStatusSet.IsPosition3D = false;
			ResetRenderingOrder();
		}

		/// <summary>
		/// The order is the negated sum of the parent's and own z: a parent z of 10 and an own z of
		/// 5 give order -15.
		/// </summary>
		protected void SetOrderByPositionZ()
		{
			var parentPositionZ = ParentLayer?.VisualStatusSet.Now.Position.z ?? 0.0f;
			var positionZ = parentPositionZ + VisualStatusSet.Now.Position.z;
			SetTemporarilyRenderingOrder((int)-positionZ);
		}

		public void SetDefaultLinkPlane(string key)
		{
			defaultLinkPlane = key;
			ResetLinkPlane();
		}

		public void ResetLinkPlane()
		{
			SetLinkPlane(defaultLinkPlane);
		}

		public void PresetLinkPlane(string key)
		{
			preLinkPlaneKey = key;
		}

		/// <summary>
		/// Applies the key preset by PresetLinkPlane once; a null key returns false.
		/// </summary>
		public bool SetLinkPlane()
		{
			var key = preLinkPlaneKey;
			preLinkPlaneKey = null;
			return SetLinkPlane(key);
		}

		/// <summary>
		/// The key is looked up and tested as CsPlane, then CsColorPlane, then CsVideoPlane; any
		/// other plane type returns false. Only the CsPlane overload calls ChangeLinkGraphic.
		/// </summary>
		public bool SetLinkPlane(string key)
		{
			preLinkPlaneKey = null;
			if (key == null) return false;

			if (KeyManager<PlaneManager, CsPlaneBase>.Instance[key] is CsPlane plane)
			{
				return SetLinkPlane(plane);
			}

			if (KeyManager<PlaneManager, CsPlaneBase>.Instance[key] is CsColorPlane colorPlane)
			{
				return SetLinkPlane(colorPlane);
			}

			if (KeyManager<PlaneManager, CsPlaneBase>.Instance[key] is CsVideoPlane movPlane)
			{
				return SetLinkPlane(movPlane);
			}

			return false;
		}

		public virtual bool SetLinkPlane(CsPlane plane)
		{
			var (result, needChangeLinkGraphic) = LinkPlane(plane);
			if (needChangeLinkGraphic)
				plane.ChangeLinkGraphic();
			return result;
		}

		public virtual bool SetLinkPlane(CsPlaneBase plane)
		{
			return LinkPlane(plane).result;
		}

		public virtual bool SetLinkPlane(CsColorPlane plane)
		{
			return LinkPlane(plane).result;
		}

		public virtual bool SetLinkPlane(CsVideoPlane plane)
		{
			return LinkPlane(plane).result;
		}

		/// <summary>
		/// The old area is invalidated before reparenting and the new one after, so both places
		/// redraw. The second flag is true only when the graphic actually relinked, not when the
		/// plane was already its parent.
		/// </summary>
		private (bool result, bool needChangeLinkGraphic) LinkPlane(CsPlaneBase plane)
		{
			if (plane == null) return (false, false);
			if (ParentLayer == plane) return (true, false);

			var isChange = DisplayTarget != DisplayTargetType.Plane;
			DisplayTarget = DisplayTargetType.Plane;
			SetTarget2D();
			linkPlane = plane;
			linkPlaneName = plane.KeyName;
			Invalidate(oldVisualStatus);
			SetParentLayer(plane);
			Invalidate(newVisualStatus);
			if (isChange)
				OnChangeTargetPlane();
			return (true, true);
		}

		/// <summary>
		/// With isForced, returns the stored plane even while the graphic targets a layer set.
		/// </summary>
		public CsPlaneBase GetLinkPlane(bool isForced = false)
		{
			if (!isForced && DisplayTarget != DisplayTargetType.Plane)
			{
				return null;
			}
			return linkPlane;
		}
		
		/// <summary>
		/// Zero unless the graphic targets a plane that is a CsPlane.
		/// </summary>
		public Vector2 GetLinkPlaneSize()
		{
			if (DisplayTarget != DisplayTargetType.Plane)
			{
				return Vector2.zero;
			}
			if (linkPlane is not CsPlane plane)
			{
				return Vector2.zero;
			}
			return new Vector2(plane.VramRect.width, plane.VramRect.height);
		}

		/// <summary>
		/// Takes the mask's world centre and scale and turns them into a rect: centre (0, 0) with
		/// scale (200, 100) gives Rect(-100, -50, 200, 100). Without a mask object the centre and
		/// size stay zero.
		/// </summary>
		public Rect GetLinkPlaneRect()
		{
			if (DisplayTarget != DisplayTargetType.Plane)
			{
				return Rect.zero;
			}

			if (linkPlane is not CsPlane plane)
			{
				return Rect.zero;
			}

			var vramMaskRect = Vector3.zero;
			var vramMaskSize = Vector2.zero;

			if (plane.PlaneVramMaskGameObject != null)
			{
				vramMaskRect = plane.PlaneVramMaskGameObject.gameObject.transform.localToWorldMatrix.MultiplyPoint(vramMaskRect);
				vramMaskSize = plane.PlaneVramMaskGameObject.gameObject.transform.localScale;
			}
			else if (plane is CsFesPlane fesPlane)
			{
				if (fesPlane.PlaneFesVramMaskGameObject != null)
				{
					vramMaskRect = fesPlane.PlaneFesVramMaskGameObject.gameObject.transform.localToWorldMatrix.MultiplyPoint(vramMaskRect);
					vramMaskSize = fesPlane.PlaneFesVramMaskGameObject.gameObject.transform.localScale;
				}
			}

			vramMaskRect.x -= vramMaskSize.x / 2;
			vramMaskRect.y += vramMaskSize.y / 2;

			return new Rect(vramMaskRect.x, vramMaskRect.y - vramMaskSize.y, vramMaskSize.x, vramMaskSize.y);
		}


		/// <summary>
		/// These hooks return false here, which UpdateImage treats as a failed build; derived
		/// graphics override them.
		/// </summary>
		public virtual bool ReadFile(string fileName)
		{
			return false;
		}

		public virtual bool ReadFileWithAnimation(AtxImage atx, string filename, string anmfilename = null)
		{
			return false;
		}

		public virtual bool CreateColorBox(Color32 color, Vector2 size)
		{
			return false;
		}

		public void ChangeGameObjectSibling(int sibling)
		{
			if (GraphicBaseGameObject != null)
			{
				GraphicBaseGameObject.transform.SetSiblingIndex(sibling);
			}
		}

		public virtual void SetColorMode(ColorMode mode)
		{
			colorMode = mode;
		}

		public ColorMode GetColorMode()
		{
			return colorMode;
		}

		public virtual void SetBlurLevel(float level)
		{
			blurLevel = level;
		}

		public float GetBlurLevel()
		{
			return blurLevel;
		}

		public virtual Rect GetBoundingBox()
		{
			return Rect.zero;
		}

		public virtual AttributeInfo GetAttribute(int id)
		{
			return null;
		}

		/// <summary>
		/// Copies link and render settings into a new graphic, whose constructor gives it its own
		/// game object. The status set and parent are not copied.
		/// </summary>
		public virtual CsGraphic MakeClone()
		{
			var clone = new CsGraphic();
			clone.linkPlane = linkPlane;
			clone.linkPlaneName = linkPlaneName;
			clone.orderPriority = orderPriority;
			clone.colorMode = colorMode;
			clone.blurLevel = blurLevel;
			clone.referenceId = referenceId;
			if (Attribute != null)
			{
				foreach (var kv in Attribute)
				{
					clone.Attribute.Add(kv.Key, kv.Value);
				}
			}
			return clone;
		}

		public virtual void SetRenderingOrder(int order)
		{
			orderPriority = order;
		}

		public virtual void SetTemporarilyRenderingOrder(int order)
		{
		}

		/// <summary>
		/// Reapplies the stored order through the virtual setter, so overrides apply it again.
		/// </summary>
		public void ResetRenderingOrder()
		{
			SetRenderingOrder(orderPriority);
		}

		// ********** serialize ********** //

		#region Save keyword *************

		private const string strFilename = "filename";
		private const string strLinkPlane = "linkPlane";
		private const string strOrderPriority = "priority";
		private const string strColorMode = "colorMode";
		private const string strBlurLevel = "blurLevel";
		private const string strReferenceID = "referenceID";

		#endregion

		/// <summary>
		/// The plane's key for a plane target, otherwise "2D" or "3D"; TargetModeFromSaveKey reads
		/// this form.
		/// </summary>
		public override string TargetModeToSaveKey()
		{
			switch (DisplayTarget)
			{
				case DisplayTargetType.Plane:
					return linkPlane?.KeyName ?? "";
				case DisplayTargetType.LayerSet2D:
					return "2D";
				case DisplayTargetType.LayerSet3D:
					return "3D";
				default:
					return "";
			}
		}

		/// <summary>
		/// Switches on the first space-separated word. "pl" passes the whole key to SetLinkPlane,
		/// so "pl 3" links to the plane keyed "pl 3". Unknown words leave the target unchanged.
		/// </summary>
		private void TargetModeFromSaveKey(string key)
		{
			if (string.IsNullOrWhiteSpace(key)) return;

			var mode = key.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)[0];
			switch (mode)
			{
				case "pl":
					SetLinkPlane(key);
					break;
				case "2D":
					SetTargetLayer2D();
					break;
				case "3D":
					SetTargetLayer3D();
					break;
			}
		}

		public override void OnSaveData(File.SaveBuffer saveBuffer)
		{
			base.OnSaveData(saveBuffer);

			saveBuffer.SetString(strFilename, FileName);
			saveBuffer.SetString(strLinkPlane, TargetModeToSaveKey());
			saveBuffer.SetInt(strOrderPriority, orderPriority);
			saveBuffer.SetInt(strColorMode, (int)colorMode);
			saveBuffer.SetInt(strReferenceID, referenceId);
			saveBuffer.SetFloat(strBlurLevel, blurLevel);
		}

		/// <summary>
		/// A saved file name queues a reload, while an empty one clears the graphic. The target is
		/// kept only as a name here and applied in OnAfterLoad.
		/// </summary>
		public override bool OnLoadData(File.SaveBuffer saveBuffer)
		{
			var result = base.OnLoadData(saveBuffer);

			if (VisualStatusSet is Status.GraphicVisualStatusSet graphicStatus)
			{
				var fileName = saveBuffer.GetString(strFilename);
				if (string.IsNullOrEmpty(fileName))
				{
					FileName = "";
					ClearGraphic();
				}
				else
				{
					graphicStatus.FileName = fileName;
					graphicStatus.IsLoaded = true;
				}
			}

			linkPlaneName = saveBuffer.GetString(strLinkPlane);
			orderPriority = saveBuffer.GetInt(strOrderPriority);
			colorMode = (ColorMode)saveBuffer.GetInt(strColorMode);
			referenceId = saveBuffer.GetInt(strReferenceID);
			blurLevel = saveBuffer.GetFloat(strBlurLevel);

			return result;
		}

		public override void OnDebugData(File.SaveBuffer saveBuffer, File.SaveDebugText text)
		{
			base.OnDebugData(saveBuffer, text);

			text.Add("[CsGraphic]");
			if (VisualStatusSet is Status.GraphicVisualStatusSet)
			{
				var fileName = saveBuffer.GetString(strFilename);
				text.Add("filename : " + fileName);
			}

			// The saved values go to locals, so showing debug data leaves the live fields as they are.
			var linkPlaneName = saveBuffer.GetString(strLinkPlane);
			text.Add("linkPlane : " + linkPlaneName);
			var orderPriority = saveBuffer.GetInt(strOrderPriority);
			text.Add($"{strOrderPriority} : {orderPriority}");
			var colorMode = (ColorMode)saveBuffer.GetInt(strColorMode);
			text.Add($"{strColorMode} : {colorMode}");
			var referenceId = saveBuffer.GetInt(strReferenceID);
			text.Add($"{strReferenceID} : {referenceId}");
			var blurLevel = saveBuffer.GetFloat(strBlurLevel);
			text.Add($"{strBlurLevel} : {blurLevel}");
		}

		public override bool OnAfterLoad()
		{
			var result = base.OnAfterLoad();
			TargetModeFromSaveKey(linkPlaneName);
			return result;
		}

		/// <summary>
		/// Lists the same keys that OnSaveData writes.
		/// </summary>
		public override List<string> GetSavePackKeys()
		{
			var list = base.GetSavePackKeys();
			list.Add(strFilename);
			list.Add(strLinkPlane);
			list.Add(strOrderPriority);
			list.Add(strColorMode);
			list.Add(strReferenceID);
			list.Add(strBlurLevel);
			return list;
		}

		/// <summary>
		/// Saved as an int, so these numbers must stay fixed for saved data to load back.
		/// </summary>
		public enum ColorMode
		{
			Normal = 0,
			Mono = 1,
			Sepia = 2,
			NP = 3,
		}

		public class AttributeInfo
		{
			public int x;
			public int y;
			public int width;
			public int height;
			public int color;
		}
	}

}
