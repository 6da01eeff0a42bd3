/*
 * Base scripted visual object that ties a parent/child tree to a layer object (csObject) and keeps
 * a visual status set in step with that layer's motion playback. ExecMotion advances the layer's
 * motion and, when values changed, copies them into Status through ApplyMotionStatus. ApplyStatus
 * pushes Status back to the layer. SetParentObject records parent links at once, but the
 * GameObject transform is reparented only on the next Update, through isAttachParent. Each parent
 * holds its children in a set, and Dispose removes the object from its parent's set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Status;
namespace DalraDor.Module.FeScript
{
	public class FeScriptObject
	{
		/// <summary>
		/// Values are distinct single bits (1, 2, 4, 8), so directions can be combined with bitwise
		/// OR.
		/// </summary>
		public enum Dir
		{
			Up = 1,
			Down = 2,
			Left = 4,
			Right = 8
		}
		public enum ButtonStatus
		{
			Normal,
			Active,
			PrePush,
			Push,
			PushR,
			Release,
			ReleaseR,
			Menu
		}
		public enum InitializeHead
		{
			UNKOWN,
			FILE,
			POSISION,
			PLANE,
			BLEND,
			PARENT,
			BASE,
			SIZE,
			VRAM,
			IDN,
			PRI,
			DISP,
			ENABLE,
			DEF,
			COLOR,
			STYPE,
			CHANNEL,
			KEY_U,
			KEY_D,
			KEY_L,
			KEY_R,
			POS2,
			SIZE2,
			PRI_P,
			TYPE,
			KEYBLOCK,
			TABLE,
			SGROUP,
			SYSKEY,
			MASK,
			COUNT,
			BTYPE,
			DIV,
			EXPOS,
			DIRECTPATH,
			VIEWPORT,
			ACTIVEAREA,
			GROUP,
			LINEFEED,
			SCROLLSPEED,
			DIR,
			ANM,
			NEAR,
			ID = 65536
		}
		/// <summary>
		/// One struct carries every kind of value, and the matching InitializeHead entry decides
		/// which field is read; for example, PARENT reads paramObject.
		/// </summary>
		public struct InitializeParam
		{
			public string paramString;
			public Vector2 paramVector2;
			public FeScriptObject paramObject;
			public int paramInt;
			public bool paramBool;
			public Color32 paramColor;
			public Vector3Int paramInt3;
			public int paramID;
		}
		public enum ObjectType
		{
			BASE,
			CIMAGE,
			IMAGE,
			CPLANE,
			PLANE,
			VIEW,
			BUTTON,
			DRAW,
			WIPE,
			SOUND,
			SNDTABLE,
			PANEL,
			SAVEPANEL,
			SCROLL,
			SCROLL2,
			SLIDER,
			BGTABLE,
			BGTABLE2,
			CHTABLE,
			CHTABLE2,
			CHTABLE3,
			STRING,
			IMGWND,
			PARTICLE,
			LOGSTRING,
			DIFIMAGE,
			RDRAW,
			RWIPE,
			NUMIMG,
			NVSTRING,
			WBREAK,
			RWMOS,
			RFMOS,
			M2PLANE,
			STRTABLE,
			FILELIST,
			EFKPLANE,
			STRINGUTF8,
			LOGSTRINGUTF8,
			NVSTRINGUTF8,
			VIEWPORT,
			TIPS,
			LIST,
			IMAGEPLANE,
			ANMIMAGE,
			RENDERPLANE,
			VIDEOPLANE,
			_BGBUTTON_,
			TEST,
			MAX
		}
		protected string objectName;
		protected int objectDim;
		protected string finalObjectName;
		protected FeScriptPlayer scriptPlayer;
		protected FeScriptObjectManager objectManager;
		protected HashSet<FeScriptObject> objectChildlen;
		protected float motDelay;
		protected float baseFrame;
		protected FeScriptObject objectParent;
		protected CsLayerBase csObject;
		protected bool isAttachParent;
		protected bool isSleep;
		protected bool containLangMacro;
		private bool beforeUpdateStatus;
		protected bool enablePlayMotion = true;
		public bool doneUpdate
		{
			get;
			set;
		}
		public FeScriptObject.ObjectType objectType { get; protected set; }
		/// <summary>
		/// Status and NewStatus both return the same newVisualStatus instance, while OldStatus
		/// returns the set's older copy.
		/// </summary>
		public CommonVisualStatus Status
		{
			get
			{
				return VisualStatusSet.newVisualStatus;
			}
		}
		public CommonVisualStatus OldStatus
		{
			get
			{
				return VisualStatusSet.oldVisualStatus;
			}
		}
		protected CommonVisualStatus NewStatus
		{
			get
			{
				return VisualStatusSet.newVisualStatus;
			}
		}
		public CommonVisualStatusSet VisualStatusSet { get; protected set; } = new CommonVisualStatusSet();

		public int objectID { get; private set; }
		public bool isDestroy { get; protected set; }
		/// <summary>
		/// The default 15 is 1|2|4|8, the OR of all four Dir values.
		/// </summary>
		public int EnableBlockMoveFlag { get; protected set; } = 15;
		/// <summary>
		/// A null manager is accepted, in which case scriptPlayer stays null.
		/// </summary>
		public FeScriptObject(FeScriptObjectManager manager, int id)
		{
			objectManager = manager;
			if (manager != null)
			{
				scriptPlayer = manager.scriptPlayer;
			}
			objectID = id;
			objectChildlen = new HashSet<FeScriptObject>();
			objectParent = null;
			motDelay = 0f;
			baseFrame = 0f;
			objectType = FeScriptObject.ObjectType.BASE;
		}
		~FeScriptObject()
		{
		}
		public virtual void Dispose()
		{
			if (objectParent != null)
			{
				objectParent.NotifyChildDelete(this);
			}
		}
		/// <summary>
		/// Builds the combined name as "name:dim"; for example, "btn" with dim 3 gives "btn:3".
		/// </summary>
		public void SetObjectName(string name, int dim)
		{
			objectName = name;
			objectDim = dim;
			finalObjectName = string.Format("{0}:{1}", name, dim);
		}
		public string GetObjectName()
		{
			return finalObjectName;
		}
		/// <summary>
		/// Leaves the old parent's child set before joining the new one, so the object is never
		/// listed under two parents. A non-null parent also flags the transform reparenting for the
		/// next Update.
		/// </summary>
		public void SetParentObject(FeScriptObject parent)
		{
			if (objectParent != null)
			{
				objectParent.NotifyChildDelete(this);
			}
			if (parent != null)
			{
				parent.SetChildObj(this);
			}
			objectParent = parent;
			isAttachParent = parent != null;
		}
		/// <summary>
		/// Runs only when both this object and the parent have layer objects with GameObjects.
		/// Passing false to SetParent keeps the local transform values relative to the new parent.
		/// </summary>
		private void AttachToParent()
		{
			if (csObject != null && objectParent != null && objectParent.csObject != null)
			{
				GameObject baseGameObject = csObject.BaseGameObject;
				GameObject baseGameObject2 = objectParent.csObject.BaseGameObject;
				if (baseGameObject != null && baseGameObject2 != null)
				{
					baseGameObject.transform.SetParent(baseGameObject2.transform, false);
				}
			}
		}
		/// <summary>
		/// Counts in HashSet enumeration order, which is not guaranteed to be insertion order. An
		/// index at or past Count returns null, and so does a negative index, because the counter
		/// never matches it.
		/// </summary>
		public FeScriptObject GetChildObject(int no)
		{
			if (objectChildlen.Count <= no)
			{
				return null;
			}
			int num = 0;
			foreach (FeScriptObject current in objectChildlen)
			{
				if (no == num)
				{
					return current;
				}
				num++;
			}
			return null;
		}
		public FeScriptObject GetParentObject()
		{
			return objectParent;
		}
		public FeScriptObject.ObjectType GetObjectType()
		{
			return objectType;
		}
		public virtual void SetMotionParam(string param)
		{
			if (csObject != null)
			{
				csObject.SetMotion(param);
			}
		}
		public void ResetMotionFrame(float frame)
		{
			baseFrame = frame;
		}
		public virtual void ClearMotion()
		{
			if (csObject != null)
			{
				csObject.ClearMotion();
			}
			motDelay = 0f;
		}
		/// <summary>
		/// When playback is disabled, the motion is still evaluated with a zero delta, so it holds
		/// still instead of advancing.
		/// </summary>
		public virtual bool ExecMotion(float deltaTime)
		{
			bool flag = false;
			if (csObject != null)
			{
				if (enablePlayMotion)
				{
					flag = csObject.UpdateMotion(deltaTime);
				}
				else
				{
					flag = csObject.UpdateMotion(0f);
				}
				// beforeUpdateStatus forces one more status sync on the frame after the motion
				// stops reporting changes, so the final animated values reach Status.
				if (flag || beforeUpdateStatus)
				{
					csObject.UpdateStatus();
					ApplyMotionStatus();
				}
				beforeUpdateStatus = flag;
			}
			return flag;
		}
		public virtual bool IsExecMotion()
		{
			bool result = false;
			if (csObject != null)
			{
				result = !csObject.IsTerminateMotion;
			}
			return result;
		}
		/// <summary>
		/// The order matters: terminate, then evaluate at zero delta to land on the final values,
		/// clear the motion, copy those values into Status, and push Status back to the layer.
		/// </summary>
		public virtual void TerminateMotion()
		{
			if (csObject != null)
			{
				csObject.TerminateMotion();
				csObject.UpdateMotion(0f);
				csObject.ClearMotion();
				ApplyMotionStatus();
				ApplyStatus();
			}
		}
		public void SetMotionDelay(float delay)
		{
			motDelay = delay;
		}
		public virtual void ApplyStatus()
		{
			if (csObject != null)
			{
				csObject.SetStatusAnchor(this.Status.Anchor);
				csObject.SetStatusPosition(this.Status.Position + this.Status.Shift);
				csObject.SetStatusColor(this.Status.Color);
				// The layer is hidden while the object sleeps, whatever Status.IsDisplay says.
				csObject.SetStatusDisplay(!this.isSleep && this.Status.IsDisplay);
				csObject.UpdateStatus();
			}
		}
		/// <summary>
		/// Each out value is written into Status even when its getter reports no change. The result
		/// is true if any of the six getters reported a change.
		/// </summary>
		public virtual bool ApplyMotionStatus()
		{
			bool flag = false;
			if (csObject != null)
			{
				// The same Vector3 local is reused for anchor, position, scale and rotate.
				Vector3 anchor;
				flag |= csObject.GetUpdateAnchor(out anchor);
				this.Status.Anchor = anchor;
				flag |= csObject.GetUpdatePosition(out anchor);
				this.Status.Position = anchor;
				flag |= csObject.GetUpdateScale(out anchor);
				this.Status.Scale = anchor;
				flag |= csObject.GetUpdateRotate(out anchor);
				this.Status.Rotate = anchor;
				Color32 color;
				flag |= csObject.GetUpdateColor(out color);
				this.Status.Color = color;
				bool isDisplay;
				flag |= csObject.GetUpdateDisplay(out isDisplay);
				this.Status.IsDisplay = isDisplay;
			}
			return flag;
		}
		/// <summary>
		/// Heads and params are paired by index, and the loop stops at the shorter list. Only
		/// PARENT is handled at this level.
		/// </summary>
		public virtual void SetInitializeParam(List<FeScriptObject.InitializeHead> head, List<FeScriptObject.InitializeParam> param)
		{
			for (int i = 0; i < head.Count && i < param.Count; i++)
			{
				if (head[i] == FeScriptObject.InitializeHead.PARENT)
				{
					this.SetParentObject(param[i].paramObject);
					// This is set even when paramObject is null. AttachToParent then finds no
					// parent and does nothing.
					this.isAttachParent = true;
				}
			}
		}
		public virtual void Initialize()
		{
			VisualStatusSet.SetDefault();
		}
		public virtual void Update(float deltaTime)
		{
			// Reparenting runs at most once per request, because the flag is cleared right after
			// the attempt.
			if (isAttachParent)
			{
				AttachToParent();
				isAttachParent = false;
			}
		}
		public virtual void ChangeButtonStatus(FeScriptObject.ButtonStatus status, InputTable.KEY key = InputTable.KEY.Unknown)
		{
		}
		public virtual void Sleep()
		{
			isSleep = true;
		}
		public virtual void Resume()
		{
			isSleep = false;
		}
		public virtual void ChangeKeyBlock(int blockno, int x, int y)
		{
		}
		public virtual void UpdateConfig()
		{
		}
		public virtual void UpdateSoundConfig()
		{
		}
		public virtual void ChangeLanguage()
		{
		}
		protected void NotifyChildDelete(FeScriptObject child)
		{
			if (child != null)
			{
				objectChildlen.Remove(child);
			}
		}
		protected void ChildMotionExec(float deltaTime)
		{
			foreach (FeScriptObject current in objectChildlen)
			{
				if (current != null)
				{
					current.ExecMotion(deltaTime);
				}
			}
		}
		protected bool IsChildMotionExec()
		{
			foreach (FeScriptObject current in objectChildlen)
			{
				if (current != null && current.IsExecMotion())
				{
					return true;
				}
			}
			return false;
		}
		protected void ChildMotionTerminate()
		{
			foreach (FeScriptObject current in objectChildlen)
			{
				if (current != null)
				{
					current.TerminateMotion();
				}
			}
		}
		/// <summary>
		/// A child that is already in the set is ignored, so duplicates are never stored.
		/// </summary>
		protected void SetChildObj(FeScriptObject child)
		{
			if (!objectChildlen.Contains(child))
			{
				objectChildlen.Add(child);
			}
		}
		/// <summary>
		/// Maps priority to a negative Z that nears zero as priority rises; for example, pri 1000
		/// gives -(64000/100) = -640, and pri 65000 gives 0.
		/// </summary>
		protected float PlanePriorityToZ(float pri)
		{
			return -((65000f - pri) / 100f);
		}
	}
}
