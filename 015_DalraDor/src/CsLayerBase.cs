/*
 * Keeps one node of the layer tree: its parent, its child list, and a visual status set holding an
 * old and a new status. Update walks the children first, advances the motion and calls
 * UpdateStatus only when something changed; UpdateStatus sets GameObject visibility and then
 * updates the status set. The GetUpdate methods compare old with new so callers can act only on
 * changed fields, and IsFirstVisualStatus makes them all report a change until the first
 * UpdateStatus. Saving writes the status and the motion start status as nested buffers, and
 * OnAfterLoad must follow OnLoadData to relink the relative status and restart the motion.
 */
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Status;
using DalraDor.File;
using DalraDor.Config;

namespace DalraDor
{
	public abstract class CsLayerBase : CsObject
	{
		public CsLayerId LayerId { get; protected set; }
		public LayerType LayerType { get; protected set; }
		public string LayerName { get; protected set; }
		public string KeyName { get; protected set; }

		public CommonVisualStatusSet VisualStatusSet
		{
			get => _VisualStatusSet;
			protected set
			{
				// The owner is set on the set before it is stored, so any set assigned here points
				// back at this layer.
				value.OwnerObject = this;
				_VisualStatusSet = value;
			}
		}
		private CommonVisualStatusSet _VisualStatusSet;

		/// <summary>
		/// Status and newVisualStatus name the same object, as do OldStatus and oldVisualStatus.
		/// </summary>
		public CommonVisualStatus Status => VisualStatusSet.newVisualStatus;
		public CommonVisualStatus OldStatus => VisualStatusSet.oldVisualStatus;
		protected CommonVisualStatus oldVisualStatus => VisualStatusSet.oldVisualStatus;
		protected CommonVisualStatus newVisualStatus => VisualStatusSet.newVisualStatus;
		public bool IsDisplay => newVisualStatus.IsDisplay;

		public GameObject BaseGameObject { get; protected set; } = null;

		public CsLayerBase ParentLayer { get; private set; } = null;

		/// <summary>
		/// Recurses up the parent links; a layer without a parent is its own root.
		/// </summary>
		private CsLayerBase RootLayer => (ParentLayer != null) ? ParentLayer.RootLayer : this;

		/// <summary>
		/// True until the first UpdateStatus, and again after unhiding; while true, every GetUpdate
		/// method reports a change.
		/// </summary>
		protected bool IsFirstVisualStatus = true;

		public List<CsLayerBase> InnerLayers { get; private set; } = new List<CsLayerBase>();
		//----- -----
		public CsLayerBase()
		{
			VisualStatusSet = new CommonVisualStatusSet();
		}

		public virtual void SetName(string name)
		{
			this.LayerName = name;
			if (BaseGameObject != null)
			{
				this.BaseGameObject.name = name;
			}
		}

		public string GetKeyNameType()
		{
			// Returns the text before the first space: "bg 01" gives "bg", while a name with no
			// space or one starting with a space gives null.
			if (string.IsNullOrEmpty(KeyName)) { return null; }
			int index = KeyName.IndexOf(' ');
			if (index <= 0) { return null; }
			return KeyName.Substring(0, index);
		}

		//現在は変化があった場合、変更とする
		//検証用に戻り値を設定
		public bool SetParentLayer(CsLayerBase parentLayer)
		{
			if (parentLayer == null)
			{
				return false;
			}

			// When this layer's type does not accept the parent's type, nothing is changed.
			if (!(this.LayerType).IsValidParent(parentLayer.LayerType))
			{
				return false;
			}

			//変化があれば

			this.ParentLayer?.RemoveLayer(this);

			//親が無ければ RootLayerへくっつける
			ParentLayer = (parentLayer != null) ? parentLayer : RootLayer;

			ParentLayer?.AddLayer(this);
			// Runs after AddLayer, so overrides already see the new ParentLayer.
			OnChangeParent(parentLayer);
			return true;
		}

		protected virtual void OnChangeParent(CsLayerBase parentLayer)
		{
			VisualStatusSet.TargetName = parentLayer.LayerName;
		}

		protected void AddLayer(CsLayerBase layer)
		{
			this.InnerLayers.Add(layer);
		}

		protected bool RemoveLayer(CsLayerBase layer)
		{
			return this.InnerLayers.Remove(layer);
		}

		public override void Dispose()
		{
			if (!isDispose)
			{
				// A layer with a parent only detaches from it and keeps its children. A root
				// disposes each child, and since each child's parent is cleared first, the child
				// takes this same branch, so the whole subtree goes.
				if (ParentLayer != null)
				{
					ParentLayer.RemoveLayer(this);
					this.ParentLayer = null;
				}
				else
				{
					foreach (var l in InnerLayers)
					{
						l.ParentLayer = null;
						l.Dispose();
					}
					InnerLayers.Clear();

				}

				// Frees the ID in the shared registry so its number can be reused.
				this.LayerId?.Dispose();
			}

			base.Dispose();
		}


		private bool IsValidParentLayerType(CsLayerBase parentLayer)
		{
			_ = parentLayer.LayerType;
			return false;
		}

		//----- -----
		protected RelativeStatus LinkedRelativeStatus = null;

		/// <summary>
		/// A linked relative status makes Update call UpdateStatus whenever that status reports a
		/// change; calling with no argument unlinks.
		/// </summary>
		public void LinkRelativeStatus(RelativeStatus status = null)
		{
			LinkedRelativeStatus = status;
		}
		//----- -----
		public virtual void Update()
		{
			if (this.isDispose)
			{
				return;
			}

			// Children update before their parent.
			foreach (var l in this.InnerLayers)
			{
				l.Update();
			}

			// UpdateMotion is the left operand, so it runs every frame even when
			// IsFirstVisualStatus is already true.
			bool isUpdate = UpdateMotion(SingletonMonoBehaviour<DalraDor>.Instance.DeltaTime) || IsFirstVisualStatus;

			if (LinkedRelativeStatus != null)
			{
				isUpdate |= LinkedRelativeStatus.Status.IsUpdate;
			}

			// The status set's own flags are checked only when motion, first use and the linked
			// status gave no reason to update.
			if (!isUpdate)
			{
				var g = this.VisualStatusSet as GraphicVisualStatusSet;
				isUpdate |= VisualStatusSet.IsUpdate;
				if (g != null)
				{
					isUpdate |= g.IsCreated || g.IsLoaded;
				}
			}

			if (isUpdate)
			{
				UpdateStatus();
			}
		}

		public override bool SetMotion(string[] param)
		{
			return MotionPlayer.SetGraphicMotion(this.VisualStatusSet, param);
		}

		public void ResetMotion()
		{
			//現在から開始へ飛ばしてモーション停止させる
			MotionPlayer.SetTargetStatus(this.VisualStatusSet, null);
			MotionPlayer.LoadStartStatus(this.VisualStatusSet, null);
		}

		public virtual void UpdateStatus()
		{
			if (this.isDispose)
			{
				return;
			}

			if (BaseGameObject != null)
			{
				// A temporary hide wins over the status. Otherwise the object is shown only when
				// IsDisplay is set and the color alpha is above zero, so a fade down to alpha 0
				// switches it off.
				if (temporaryHide)
				{
					this.BaseGameObject.SetActive(false);
				}
				else
				{
					bool isActive;
					this.GetUpdateDisplay(out isActive);

					Color32 col;
					this.VisualStatusSet.GetUpdateColor(out col);
					if (0 == col.a)
					{
						isActive = false;
					}

					this.BaseGameObject.SetActive(isActive);
				}
			}

			// Runs even without a GameObject and clears the first-use flag, so later GetUpdate
			// calls report only real changes.
			this.VisualStatusSet.Update();
			this.IsFirstVisualStatus = false;
		}

		public virtual void ClearStatus()
		{
			this.ClearMotion();
			this.VisualStatusSet.Clear();
		}

		public virtual void SetStatusDefault()
		{
			this.VisualStatusSet.SetDefault();
		}

		public void SetStatusAnchor(Vector3 value)
		{
			this.newVisualStatus.Anchor = value;
		}

		public void SetStatusPosition(Vector3 value)
		{
			this.newVisualStatus.Position = value;
		}


		public void SetStatusScale(Vector3 value)
		{
			this.newVisualStatus.Scale = value;
		}

		public void SetStatusRotate(Vector3 value)
		{
			this.newVisualStatus.Rotate = value;
		}

		public void SetStatusShift(Vector3 value)
		{
			this.newVisualStatus.Shift = value;
		}

		public void SetStatusColor(Color32 value)
		{
			this.newVisualStatus.Color = value;
		}

		public virtual void SetStatusDisplay(bool value)
		{
			this.newVisualStatus.IsDisplay = value;
		}
		public void SetStatusTone(Color value)
		{
			this.newVisualStatus.Tone = value;
		}

		//----- -----

		public void SetStatusAnchor(VectorMask mask)
		{
			// Vector3 is a struct, so the property value is copied, changed through the mask and
			// written back; changing the copy alone would leave the status as it was.
			Vector3 v = this.newVisualStatus.Anchor;
			mask.Copy(ref v);
			this.newVisualStatus.Anchor = v;
		}

		public void SetStatusPosition(VectorMask mask)
		{
			Vector3 v = this.newVisualStatus.Position;
			mask.Copy(ref v);
			this.newVisualStatus.Position = v;
		}


		public void SetStatusScale(VectorMask mask)
		{
			Vector3 v = this.newVisualStatus.Scale;
			mask.Copy(ref v);
			this.newVisualStatus.Scale = v;
		}

		public void SetStatusRotate(VectorMask mask)
		{
			Vector3 v = this.newVisualStatus.Rotate;
			mask.Copy(ref v);
			this.newVisualStatus.Rotate = v;
		}

		public void SetStatusShift(VectorMask mask)
		{
			Vector3 v = this.newVisualStatus.Shift;
			mask.Copy(ref v);
			this.newVisualStatus.Shift = v;
		}

		//----- -----
		public bool GetUpdateAnchor(out Vector3 value)
		{
			// Each GetUpdate method hands out the new value and returns true on first use or when
			// the new value differs from the old one.
			value = this.newVisualStatus.Anchor;
			return (IsFirstVisualStatus || (this.oldVisualStatus.Anchor != this.newVisualStatus.Anchor));
		}
		public bool GetUpdatePosition(out Vector3 value)
		{
			value = this.newVisualStatus.Position;
			return (IsFirstVisualStatus || (this.oldVisualStatus.Position != this.newVisualStatus.Position));
		}
		public bool GetUpdateScale(out Vector3 value)
		{
			value = this.newVisualStatus.Scale;
			return (IsFirstVisualStatus || (this.oldVisualStatus.Scale != this.newVisualStatus.Scale));
		}
		public bool GetUpdateRotate(out Vector3 value)
		{
			value = this.newVisualStatus.Rotate;
			return (IsFirstVisualStatus || (this.oldVisualStatus.Rotate != this.newVisualStatus.Rotate));
		}
		public bool GetUpdateShift(out Vector3 value)
		{
			value = this.newVisualStatus.Shift;
			return (IsFirstVisualStatus || (this.oldVisualStatus.Shift != this.newVisualStatus.Shift));
		}

		public bool GetUpdateColor(out Color32 value)
		{
			value = this.newVisualStatus.Color;
			// Color32 defines no == operator, so both sides are compared as Color.
			return (IsFirstVisualStatus || ((Color)this.oldVisualStatus.Color != (Color)this.newVisualStatus.Color));
		}

		public bool GetUpdateDisplay(out bool value)
		{
			value = this.newVisualStatus.IsDisplay;
			return (IsFirstVisualStatus || (this.oldVisualStatus.IsDisplay != this.newVisualStatus.IsDisplay));
		}

		public bool GetUpdateTone(out Color value)
		{
			value = this.newVisualStatus.Tone;
			return (IsFirstVisualStatus || (this.oldVisualStatus.Tone != this.newVisualStatus.Tone));
		}


		public void CopyStatus(CsLayerBase layer)
		{
			this.oldVisualStatus.Copy(layer.oldVisualStatus);
			this.newVisualStatus.Copy(layer.newVisualStatus);
		}

		public virtual void TemporaryHide(bool hide)
		{
			temporaryHide = hide;

			// Unhiding forces a full refresh on the next Update, since fields changed while hidden
			// would not otherwise count as changed. Hiding switches the object off at once instead
			// of waiting for UpdateStatus.
			if (!hide)
			{
				IsFirstVisualStatus = true;
				VisualStatusSet.ForcedUpdate();
			}
			else if (this.BaseGameObject != null)
			{
				this.BaseGameObject.SetActive(false);
			}
		}

		public virtual string TargetModeToSaveKey()
		{
			return "";
		}

		/// <summary>
		/// Set by TemporaryHide; while true, UpdateStatus keeps the GameObject inactive.
		/// </summary>
		protected bool temporaryHide = false;

		//----- -----
		private const string strName = "name";
		private const string strStatus = "status";
		private const string strRelativeStatus = "relativeStatus";
		private const string strMotionStartStatus = "motionStartStatus";

		private string relativeStatusName = "";
		private CommonVisualStatusSet motionStartVisualStatusSet = new CommonVisualStatusSet();

		public override void OnSaveData(SaveBuffer saveBuffer)
		{
			base.OnSaveData(saveBuffer);

			saveBuffer.SetString(strName, this.LayerName);

			// The status is written into its own buffer and stored as bytes under one key.
			var work = new SaveBuffer();

			work.OnSaveDataProcess(this.VisualStatusSet, false);
			saveBuffer[strStatus] = work.ToByteArray();

			// Only the key name of the linked relative status is saved; OnAfterLoad looks the
			// status up again by that name.
			saveBuffer.SetString(strRelativeStatus, LinkedRelativeStatus?.KeyName);

			work = new SaveBuffer();
			//元の動きが、フェード中であった場合に、セーブ時でその値が残るのを避けるため
			work.OnSaveDataProcess(this.MotionPlayer.startVisualStatus, false);
			saveBuffer[strMotionStartStatus] = work.ToByteArray();
		}

		public override bool OnLoadData(SaveBuffer saveBuffer)
		{
			var result = base.OnLoadData(saveBuffer);


			// ScreenMag is read from the current config and overwrites the loaded value in both
			// sets, so the current setting wins over the saved one.
			var magValue = SingletonClass<ConfigData>.Instance.SystemSetting.ScreenMag;
			this.LayerName = saveBuffer.GetString(strName);
			// The ?. skips loading when FromByteArray returns null.
			SaveBuffer.FromByteArray(saveBuffer[strStatus])?.OnLoadDataProcess(this.VisualStatusSet);
			relativeStatusName = saveBuffer.GetString(strRelativeStatus);
			// The saved start status goes into a separate set, not the live one, and is handed to
			// the motion player in OnAfterLoad.
			SaveBuffer.FromByteArray(saveBuffer[strMotionStartStatus])?.OnLoadDataProcess(motionStartVisualStatusSet);
			this.VisualStatusSet.Now.ScreenMag = magValue;
			motionStartVisualStatusSet.Now.ScreenMag = magValue;

			return result;
		}

		public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			base.OnDebugData(saveBuffer, text);

			// Only the name, the relative status and the status are written to the debug text; the
			// motion start status is left out.
			text.Add("[CsLayerBase]");
			text.Add("name : " + saveBuffer.GetString(strName));
			text.Add("relativeStatus : " + saveBuffer.GetString(strRelativeStatus));
			var work = SaveBuffer.FromByteArray(saveBuffer[strStatus]);
			if (work != null)
			{
				work.OnDebugDataProcess(this.VisualStatusSet, text);
			}
		}

		public override List<string> GetSavePackKeys()
		{
			List<string> saveKeys = base.GetSavePackKeys();

			saveKeys.Add(strName);
			saveKeys.Add(strRelativeStatus);
			//$ このキーだけ セーブなしなら消え、ロードしてもセーブしていないなら戸惑うかも.
			saveKeys.Add(strMotionStartStatus);

			//$ やり方的に最後がベストか.
			saveKeys.Add(strStatus);

			return saveKeys;
		}

		public override bool OnAfterLoad()
		{
			var b = base.OnAfterLoad();

			// The relative status is resolved by name through RelativeStatusManager; an empty name
			// leaves the layer unlinked.
			if (string.IsNullOrEmpty(relativeStatusName))
			{
				LinkedRelativeStatus = null;
			}
			else
			{
				LinkedRelativeStatus = null;
				LinkRelativeStatus(RelativeStatusManager.Instance[relativeStatusName]);
			}

			//Start/Targetが同じだと、1秒しか戻されなかったがことをここで修正
			MotionPlayer.SetTargetStatus(this.VisualStatusSet, null);
			MotionPlayer.LoadStartStatus(motionStartVisualStatusSet, null);

			return b;
		}

	}
}
