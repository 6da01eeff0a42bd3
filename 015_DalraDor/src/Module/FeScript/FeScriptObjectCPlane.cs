/*
 * Holds the settings of a flat plane object, read from script initialize parameters (position,
 * anchor, size, color, alpha, priority, display flag, viewport), and builds a CsColorPlane from
 * them in Initialize, attached to the script player's root layer. SetInitializeParam has to run
 * before Initialize, because Initialize reads Size, Viewport and Priority. Priority is not used as
 * a depth directly: SetPriority turns it into the anchor's z. Sleep hides the plane and keeps its
 * display flag in tmpDisplay so Resume can restore it. Subclasses replace Initialize to build
 * other plane kinds but share csPlane, the parameter parsing and Dispose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectCPlane : FeScriptObject
	{
		/// <summary>
		/// Concrete plane built by Initialize and also stored in csObject, so status applied
		/// through the base reaches it; Dispose disposes it and sets it to null.
		/// </summary>
		protected CsPlaneBase csPlane;

		/// <summary>
		/// Only meaningful after Sleep: it starts false, so a Resume without an earlier Sleep
		/// leaves the plane hidden.
		/// </summary>
		protected bool tmpDisplay;

		/// <summary>
		/// Script priority, 5000 unless PRI sets it; SetPriority converts it with PlanePriorityToZ.
		/// </summary>
		protected float Priority = 5000f;

		public Vector2 Size { get; protected set; } = Vector2.zero;


		/// <summary>
		/// Rect.zero means "no viewport", and Initialize then skips SetViewport.
		/// </summary>
		protected Rect Viewport = Rect.zero;

		public FeScriptObjectCPlane(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			Status.Position = Vector3.zero;
			Status.Anchor = Vector3.zero;
			// Opaque white by default; BLEND changes only the alpha byte of this color.
			Status.Color = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
			Status.IsDisplay = true;
			objectType = ObjectType.CPLANE;
		}

		~FeScriptObjectCPlane()
		{
		}

		public override void Dispose()
		{
			if (csPlane != null)
			{
				csPlane.Dispose();
				csPlane = null;
			}
			base.Dispose();
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			// head and param are parallel lists, and the shorter one bounds the loop. A later
			// entry overwrites an earlier one, so POSISION followed by POS2 keeps the image
			// position from POS2.
			for (int i = 0; i < head.Count && i < param.Count; i++)
			{
				switch (head[i])
				{
				case InitializeHead.POSISION:
					Status.Position = param[i].paramVector2;
					break;
				case InitializeHead.BASE:
					Status.Anchor = param[i].paramVector2;
					break;
				case InitializeHead.POS2:
				{
					// If the string does not resolve to a file name and id, Position keeps its
					// earlier value; SIZE2 and VIEWPORT behave the same way.
					if (objectManager.GetFilenameAndID(param[i].paramString, out var fileName2, out var id2))
					{
						Status.Position = scriptPlayer.GetImagePos(fileName2, id2, false);
					}
					break;
				}
				case InitializeHead.SIZE:
					Size = param[i].paramVector2;
					break;
				case InitializeHead.SIZE2:
				{
					if (objectManager.GetFilenameAndID(param[i].paramString, out var fileName, out var id))
					{
						Size = scriptPlayer.GetImageSize(fileName, id, false);
					}
					break;
				}
				case InitializeHead.COLOR:
					Status.Color = param[i].paramColor;
					break;
				case InitializeHead.BLEND:
					// Keeps r, g and b and replaces only alpha; in an unchecked context the byte
					// cast wraps, so 256 gives 0.
					Status.Color = new Color32(Status.Color.r, Status.Color.g, Status.Color.b, (byte)param[i].paramInt);
					break;
				case InitializeHead.PRI:
					Priority = param[i].paramInt;
					break;
				case InitializeHead.DISP:
					Status.IsDisplay = param[i].paramBool;
					break;
				case InitializeHead.VIEWPORT:
				{
					if (objectManager.GetFilenameAndID(param[i].paramString, out var fileName3, out var id3))
					{
						Vector2 imagePos = scriptPlayer.GetImagePos(fileName3, id3, true);
						Vector2 imageSize = scriptPlayer.GetImageSize(fileName3, id3, true);
						Viewport = new Rect(imagePos, imageSize);
					}
					break;
				}
				}
			}
		}

		public override void Initialize()
		{
			CsColorPlane csColorPlane = new CsColorPlane();
			csPlane = csColorPlane;
			csObject = csPlane;
			enablePlayMotion = false;
			csPlane.SetParentLayer(scriptPlayer.FesLayerSet.RootLayer);
			// Size is truncated toward zero, so (12.7, 8.2) becomes (12, 8).
			Vector2Int size = new Vector2Int((int)Size.x, (int)Size.y);
			csColorPlane.SetSize(size);
			csPlane.UpdateKeyName(finalObjectName);
			if (isAttachParent)
			{
				csPlane.enableCorrectPosition = false;
			}
			if (Viewport != Rect.zero)
			{
				csPlane.SetViewport(Viewport);
			}
			// SetPriority writes z into Status before ApplyStatus pushes Status to the plane.
			SetPriority();
			ApplyStatus();
		}

		public CsPlaneBase GetPlane()
		{
			return csPlane;
		}

		protected void SetPriority()
		{
			float z = PlanePriorityToZ(Priority);
			Vector3 anchor = Status.Anchor;
			anchor.z = z;
			Status.Anchor = anchor;
		}

		public float GetPriority()
		{
			return Priority;
		}

		public Vector3 GetVramPosition()
		{
			Vector3 result = Vector3.zero;
			// Only a CsFesPlane gives a value: the world position of its mask object minus its
			// local position. Every other plane type returns zero.
			if (csPlane != null && csPlane is CsFesPlane csFesPlane)
			{
				result = csFesPlane.PlaneFesVramMaskGameObject.transform.position - csFesPlane.PlaneFesVramMaskGameObject.transform.localPosition;
			}
			return result;
		}

		public Vector3 GetPosition()
		{
			Vector3 result = Vector3.zero;
			if (csObject != null)
			{
				// Reads the render object's status, not this object's own Status.
				result = csObject.Status.Position;
			}
			return result;
		}

		public override void Sleep()
		{
			base.Sleep();
			if (csPlane != null)
			{
				tmpDisplay = csPlane.Status.IsDisplay;
				csPlane.Status.IsDisplay = false;
			}
			ApplyStatus();
		}

		public override void Resume()
		{
			base.Resume();
			if (csPlane != null)
			{
				csPlane.Status.IsDisplay = tmpDisplay;
			}
			ApplyStatus();
		}
	}
}
