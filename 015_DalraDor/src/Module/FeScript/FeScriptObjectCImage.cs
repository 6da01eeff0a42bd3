/*
 * Script image object that shows a solid colour box built from a mesh container, or borrows a
 * graphic owned elsewhere when in reference mode. Parameters set position, size, colour, priority,
 * plane and mask. Initialize then builds the box, sets its depth and rendering order, applies the
 * status and links it to its plane. The colour comes from imageColor scaled per channel by
 * imageTone as a percentage. Plane attachment is kept both ways: the image remembers its plane,
 * and the plane is told to attach or detach the image.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalraDor.Module.FeScript
{
	public class FeScriptObjectCImage : FeScriptObject
	{
		protected enum BaseType
		{
			FeScript,
			Scene,
		}

		public CsGraphic csGraphic { get; protected set; } = null;
		public Vector2 Size { get; protected set; } = Vector2.zero;
		public Vector2 Offset { get; protected set; } = Vector2.zero;

		protected FeScriptObject Plane = null;
		protected BaseType baseType = BaseType.FeScript;
		/// <summary>
		/// Draw priority. The PRI parameter stores ten times its value, and SetPriority turns it
		/// into anchor depth.
		/// </summary>
		public float Priority = 0;
		protected bool enableKeyPosition = false;
		protected Vector2 keyPosition = Vector2.zero;
		protected int keyPositionAnchor = 0;
		protected Vector2 cursorPosition = Vector2.zero;
		protected Color32 imageColor;
		/// <summary>
		/// Per-channel percentage applied to imageColor; 100 leaves the colour unchanged.
		/// </summary>
		protected Color32 imageTone;
		protected bool modeMask = false;
		protected ImageFlipAttribute imageAttribute = new ImageFlipAttribute();
		/// <summary>
		/// True when csGraphic belongs to another object, so releasing only unlinks it and does not
		/// dispose it.
		/// </summary>
		protected bool modeReference = false;
		protected bool tmpDisplay;

		public FeScriptObjectCImage(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			this.Status.Position = Vector3.zero;
			this.Status.Anchor = Vector3.zero;
			this.Status.Color = new Color32(255, 255, 255, 255);
			this.Status.IsDisplay = true;

			// Starts with the key position off, which stores the (16,8) default offset.
			SetKeyPosition(false, 0, 0, 0);

			imageColor = new Color32(255, 255, 255, 255);
			imageTone = new Color32(100, 100, 100, 100);
			modeReference = false;

			objectType = ObjectType.CIMAGE;
		}

		~FeScriptObjectCImage()
		{

		}

		public override void Dispose()
		{
			ReleaseImage();
			base.Dispose();
		}

		public void ReleaseImage()
		{
			// An owned graphic is invalidated and disposed, while a borrowed one is only unlinked
			// from its plane. Either way, both references and the ownership flag are cleared.
			if (!modeReference)
			{
				if (csGraphic != null)
				{
					csGraphic.Invalidate(csGraphic.VisualStatusSet.Old);
					csGraphic.Dispose();
				}
			}
			else if (csGraphic != null)
			{
				csGraphic.ResetLinkPlane();
			}
			csGraphic = null;
			csObject = null;
			modeReference = false;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);

			for (int i = 0; i < head.Count && i < param.Count; ++i)
			{
				switch (head[i])
				{
					case InitializeHead.POSISION:
						this.Status.Position = param[i].paramVector2;
						break;
					case InitializeHead.BASE:
						this.Status.Anchor = param[i].paramVector2;
						break;
					case InitializeHead.POS2:
						// 名前から引っ張ってくる
						string name;
						int id;
						// If the named image is not found, the position is left unchanged.
						if (objectManager.GetFilenameAndID(param[i].paramString, out name, out id))
						{
							this.Status.Position = scriptPlayer.GetImagePos(name, id, false);
						}
						break;
					case InitializeHead.SIZE:
						Size = param[i].paramVector2;
						break;
					case InitializeHead.SIZE2:
						// 名前から引っ張ってくる
						string name2;
						int id2;
						if (objectManager.GetFilenameAndID(param[i].paramString, out name2, out id2))
						{
							Size = scriptPlayer.GetImageSize(name2, id2, false);
						}
						break;
					case InitializeHead.PLANE:
						Plane = param[i].paramObject;
						var plane = Plane as FeScriptObjectPlane;
						if (plane != null)
						{
							plane.AttachImage(this);
						}
						break;
					case InitializeHead.COLOR:
						imageColor = param[i].paramColor;
						AdjustColor();
						break;
					case InitializeHead.BLEND:
						// Keeps the current displayed RGB and takes alpha from the integer, cast
						// to byte.
						imageColor = new Color32((byte)this.Status.Color.r, (byte)this.Status.Color.g, (byte)this.Status.Color.b, (byte)param[i].paramInt);
						AdjustColor();
						break;
					case InitializeHead.PRI:
						// For example, PRI 3 gives Priority 30.
						Priority = (param[i].paramInt * 10f);
						break;
					case InitializeHead.DISP:
						this.Status.IsDisplay = param[i].paramBool;
						break;
					case InitializeHead.BTYPE:
						if (param[i].paramInt != 0)
						{
							baseType = BaseType.Scene;
						}
						break;
					case InitializeHead.MASK:
						switch (param[i].paramInt)
						{
							case 1:
								imageAttribute.Set("\\mr");
								break;
							case 2:
								imageAttribute.Set("\\mg");
								break;
							case 3:
								imageAttribute.Set("\\mb");
								break;
							case 4:
								imageAttribute.Set("\\ma");
								break;
						}
						// The mask flag is set for any value, including one outside 1 to 4 that
						// sets no attribute.
						modeMask = true;
						break;
				}
			}
		}

		public override void Initialize()
		{
			// Builds a new mesh container only when no graphic exists, so a referenced graphic is
			// kept.
			if (csGraphic == null)
			{
				csGraphic = new CsGraphicMeshContainer();
				csGraphic.referenceId = this.objectID;
			}

			SetStencilNo();

			csObject = csGraphic;

			var msh = csGraphic as CsGraphicMeshContainer;
			if (msh != null)
			{
				msh.CreateColorBox(imageColor, Size);
			}

			// For example, Size (200,100) makes the Shift below (100,50).
			isAttachParent = false;

			// 座標を中央に持ってくるShift
			this.Status.Shift = new Vector3(Size.x / 2, Size.y / 2, 0);

			// プライオリティ設定
			SetPriority();

			ApplyStatus();

			// 指定プレーンにリンク
			ChangePlane();

			if (csGraphic != null)
			{
				csGraphic.UpdateKeyName(this.finalObjectName);
				csGraphic.SetRenderingOrder((int)Priority);
			}

		}

		/// <summary>
		/// Detaches from the old plane before attaching to the new one, so the old plane no longer
		/// lists the image, then relinks the graphic.
		/// </summary>
		public void SetPlane(FeScriptObject pl)
		{
			var plane = Plane as FeScriptObjectPlane;
			if (plane != null)
			{
				plane.DettachImage(this);
			}
			Plane = pl;
			var newPlane = Plane as FeScriptObjectPlane;
			if (newPlane != null)
			{
				newPlane.AttachImage(this);
			}
			ChangePlane();
		}

		protected virtual void ChangePlane()
		{
			// Does nothing without a plane or graphic, or when the plane is not a
			// FeScriptObjectPlane. Mesh containers link through the plane with Priority, and other
			// graphics attach to its CsPlane.
			if (Plane != null && csGraphic != null)
			{
				var plane = Plane as FeScriptObjectPlane;
				if (plane != null)
				{
					if (csGraphic is CsGraphicMeshContainer)
					{
						plane.LinkGraphic(csGraphic, Priority);
					}
					else
					{
						var cplane = plane.GetPlane() as CsPlane;
						if (cplane != null)
						{
							csGraphic.SetLinkPlane(cplane);
						}
					}
				}
			}
		}

		public virtual void SetPriority()
		{
			// For example, Priority 30 gives a zpri of -9.97, so the anchor z becomes 9.97; a
			// higher priority gives a smaller z.
			float zpri = -((10000 - Priority) / 1000);
			Vector3 anc = this.Status.Anchor;
			anc.z = -zpri;
			this.Status.Anchor = anc;

			// シーン表示は一番下にあるので
			if (csGraphic != null)
			{
				var atx = GetAtx();
				if (atx != null)
				{
					atx.SetRenderingOrder(-1);
				}
				else
				{
					var simple = csGraphic as CsGraphicSimpleTexture;
					if (simple != null)
					{
						simple.SetRenderingOrder(-1);
					}
				}
			}

		}

		public virtual void SetKeyPosition(bool enable, int x, int y, int anc)
		{
			enableKeyPosition = enable;

			if (enableKeyPosition)
			{
				keyPosition.x = x;
				keyPosition.y = y;
				keyPositionAnchor = anc;
			}
			else
			{
				keyPosition.x = 16;
				keyPosition.y = 8;
				keyPositionAnchor = 0;
			}
		}

		public Vector2 GetKeyPosition()
		{
			return keyPosition;
		}

		public Vector2 GetCursorPosition()
		{
			// Offsets the plane-relative cursor by the plane's position minus its anchor, which is
			// zero without a plane.
			Vector2 cpos = cursorPosition;
			cpos += (Vector2)GetPlanePosition();
			return cpos;
		}

		public Vector3 GetPlanePosition()
		{
			Vector2 planepos = Vector2.zero;
			Vector2 planeanc = Vector2.zero;
			if (Plane != null)
			{
				planepos = Plane.Status.Position;
				planeanc = Plane.Status.Anchor;
			}
			return planepos - planeanc;
		}

		public Vector3 GetPosition()
		{
			Vector3 pos = Vector3.zero;
			if (csGraphic != null)
			{
				pos = csGraphic.Status.Position;
			}
			return pos;
		}

		public Vector3 GetImageAnchor()
		{
			Vector3 anc = Vector3.zero;
			var atx = csGraphic as CsGraphicAtrasTexture;
			if (atx != null)
			{
				anc = atx.GetImageAnchor();
			}
			return anc;
		}

		public void SetTone(Color32 tone)
		{
			imageTone = tone;
			AdjustColor();
		}

		protected void AdjustColor()
		{
			Color32 c = new Color32();
			// Channels are multiplied as ints before dividing, so red 200 with tone 50 gives 100.
			// Alpha is not toned.
			c.r = (byte)(imageColor.r * imageTone.r / 100);
			c.g = (byte)(imageColor.g * imageTone.g / 100);
			c.b = (byte)(imageColor.b * imageTone.b / 100);
			c.a = (byte)imageColor.a;
			this.Status.Color = c;
			if (csGraphic != null)
			{
				csGraphic.Status.Color = this.Status.Color;
				csGraphic.Invalidate(csGraphic.Status);
			}
		}

		public void ReferenceImage(CsGraphic cg)
		{
			// Colour is copied only when cg is an atlas texture or a mesh container, but csGraphic
			// ends up as cg whatever its type.
			ReleaseImage();
			modeReference = true;
			csGraphic = cg as CsGraphicAtrasTexture;
			if (csGraphic != null)
			{
				csGraphic.Status.Color = this.Status.Color;
			}
			else
			{
				csGraphic = cg as CsGraphicMeshContainer;
				if (csGraphic != null)
				{
					csGraphic.Status.Color = this.Status.Color;
				}
			}
			csGraphic = cg;
			csObject = cg;
			if (cg != null)
			{
				cg.UpdateStatus();
				SetPriority();
				ChangePlane();
			}
		}

		public void ReleaseReferenceImage()
		{
			ReleaseImage();
		}

		/// <summary>
		/// The result is the transform position minus the plane's VRAM position, plus the bounds'
		/// minimum corner and the graphic's own status position. It is zero without a graphic.
		/// </summary>
		public Vector3 GetVramPosition()
		{
			Vector3 pos = Vector3.zero;
			Vector3 planeOffset = Vector3.zero;
			if (csGraphic != null)
			{
				if (Plane != null)
				{
					planeOffset = (Plane as FeScriptObjectPlane).GetVramPosition();
				}
				var bounds = csGraphic.GetBoundingBox();
				if (csGraphic.BaseGameObject != null)
				{
					pos = csGraphic.BaseGameObject.transform.position - planeOffset;
				}
				pos.x += bounds.xMin;
				pos.y += bounds.yMin;
				pos.x += csGraphic.Status.Position.x;
				pos.y += csGraphic.Status.Position.y;
			}
			return pos;
		}

		public FeScriptObject GetAttachPlane()
		{
			return Plane;
		}

		protected CsGraphicAtrasTexture GetAtx()
		{
			return csGraphic as CsGraphicAtrasTexture;
		}

		protected CsGraphicMeshContainer GetMesh()
		{
			return csGraphic as CsGraphicMeshContainer;
		}

		/// <summary>
		/// Rect.zero unless the graphic is a mesh container.
		/// </summary>
		public Rect GetBoundingBox()
		{
			Rect rc = Rect.zero;
			var msh = GetMesh();
			if (msh != null)
			{
				rc = msh.GetBoundingBox();
			}
			return rc;
		}

		public virtual bool Clone(FeScriptObjectCImage src)
		{
			Plane = src.Plane;
			baseType = src.baseType;
			Priority = src.Priority;
			enableKeyPosition = src.enableKeyPosition;
			keyPosition = src.keyPosition;
			imageColor = src.imageColor;
			imageTone = src.imageTone;
			modeMask = src.modeMask;
			imageAttribute = src.imageAttribute;
			// An owned graphic is disposed before the source's state is taken. A referenced source
			// shares its graphic; otherwise Initialize builds a new box.
			if (csGraphic != null)
			{
				if (!modeReference)
				{
					csGraphic.Dispose();
				}
				csGraphic = null;
			}
			modeReference = src.modeReference;
			if (modeReference)
			{
				csGraphic = src.csGraphic;
			}
			else
			{
				Initialize();
			}
			return true;
		}

		public override void Sleep()
		{
			base.Sleep();
			if (csGraphic != null)
			{
				// The display flag is saved so that Resume restores it instead of forcing it on.
				tmpDisplay = csGraphic.Status.IsDisplay;
				csGraphic.Status.IsDisplay = false;
				csGraphic.UpdateStatus();
			}
		}

		public override void Resume()
		{
			base.Resume();
			if (csGraphic != null)
			{
				csGraphic.Status.IsDisplay = tmpDisplay;
				csGraphic.UpdateStatus();
			}
		}

		protected void SetStencilNo()
		{
			var meshObject = csGraphic as CsGraphicMeshContainer;
			if (meshObject != null)
			{
				// Only mesh containers get a stencil number, chosen by the player's ReferenceVram;
				// other values leave it as it is.
				switch (scriptPlayer.ReferenceVram)
				{
					case SystemData.ReferenceVram.Game:
						meshObject.stencilNo = 1;
						break;
					case SystemData.ReferenceVram.System:
						meshObject.stencilNo = 10;
						break;
				}
			}
		}
	}
}
