/*
 * Pairs an old and a new visual status so callers can ask which properties changed. Setters write
 * only to the new status, GetUpdate* compare new against old, and Update copies new into old to
 * close the round. IsForcedUpdate makes every GetUpdate* report a change; it is raised on
 * construction, in Clear and ForcedUpdate, and after loading. A default status can be captured
 * from the new one and restored by Clear, and saving persists only the new status under fixed
 * keys.
 */
using System.Collections.Generic;
using DalraDor.File;
using UnityEngine;

namespace DalraDor.Status
{
	public class CommonVisualStatusSet : CsStatusSet
	{
		/// <summary>
		/// Subclass constructors overwrite this; the base leaves Unknown.
		/// </summary>
		protected StatusType statusType = StatusType.Unknown;
		public string TargetName = "";
		public string Name = "";
		public bool IsPosition3D = false;

		public StatusType Type { get { return this.statusType; } }

		/// <summary>
		/// Casts the base CsStatus field, so assigning a non-CommonVisualStatus to oldStatus makes
		/// this getter throw.
		/// </summary>
		public CommonVisualStatus oldVisualStatus
		{
			get { return (CommonVisualStatus)this.oldStatus; }
			set { this.oldStatus = value; }
		}
		public CommonVisualStatus newVisualStatus
		{
			get { return (CommonVisualStatus)this.newStatus; }
			set { this.newStatus = value; }
		}

		public CommonVisualStatus defaultVisualStatus { get; protected set; }

		/// <summary>
		/// Starts true so the first round of GetUpdate* calls reports every property.
		/// </summary>
		public bool IsForcedUpdate { get; protected set; } = true;

		public CommonVisualStatus Now
		{
			get { return this.newVisualStatus; }
		}

		public CommonVisualStatus Old
		{
			get { return this.oldVisualStatus; }
		}

		public CommonVisualStatusSet()
		{
			oldVisualStatus = new CommonVisualStatus();
			newVisualStatus = new CommonVisualStatus();
			defaultVisualStatus = new CommonVisualStatus();
		}

		public void SetDefault()
		{
			// Takes a snapshot of the current new values; later setter calls on new do not alter
			// the default.
			this.defaultVisualStatus.Copy(this.newVisualStatus);
		}

		public void CopyDefault(CommonVisualStatusSet status)
		{
			this.defaultVisualStatus.Copy(status.defaultVisualStatus);
		}

		public void Clear()
		{
			// The constructor always creates a default, so the Initialize branch runs only if a
			// subclass sets defaultVisualStatus to null.
			if(defaultVisualStatus != null)
			{
				this.oldVisualStatus.Copy(defaultVisualStatus);
				this.newVisualStatus.Copy(defaultVisualStatus);
			}
			else
			{
				this.oldVisualStatus.Initialize();
				this.newVisualStatus.Initialize();
			}

			// Old and new now match and would report nothing, so this makes the next GetUpdate*
			// calls report everything.
			this.IsForcedUpdate = true;
		}

		/// <summary>
		/// Call after reading the GetUpdate* results: once new is copied into old, the comparisons
		/// return false until the next setter call or ForcedUpdate.
		/// </summary>
		public virtual void Update()
		{
			oldVisualStatus.CopyIfUpdated(newVisualStatus);
			this.IsForcedUpdate = false;
		}

		public void ForcedUpdate()
		{
			this.IsForcedUpdate = true;
		}

		#region Setter
		public void SetAnchor(Vector3 value)    { this.newVisualStatus.Anchor  = value; }
		public void SetPosition(Vector3 value)  { this.newVisualStatus.Position= value; }
		public void SetScale(Vector3 value)     { this.newVisualStatus.Scale   = value; }
		public void SetRotate(Vector3 value)    { this.newVisualStatus.Rotate  = value; }
		public void SetShift(Vector3 value)     { this.newVisualStatus.Shift   = value; }
		public void SetColor(Color32 value)     { this.newVisualStatus.Color   = value; }
		public void SetTone(Color value)        { this.newVisualStatus.Tone    = value; }
		public void SetDisplay(bool value)      { this.newVisualStatus.IsDisplay = value; }
		
		/// <summary>
		/// VectorMask.Copy receives a copy of the current vector by ref; the result is written back
		/// through the property so IsUpdate is set and, for Rotate, the quaternion is rebuilt.
		/// </summary>
		public void SetAnchor(VectorMask mask)    { Vector3 v = this.newVisualStatus.Anchor; mask.Copy(ref v); this.newVisualStatus.Anchor = v; }
		public void SetPosition(VectorMask mask)  { Vector3 v = this.newVisualStatus.Position; mask.Copy(ref v); this.newVisualStatus.Position = v; }
		public void SetScale(VectorMask mask)     { Vector3 v = this.newVisualStatus.Scale; mask.Copy(ref v); this.newVisualStatus.Scale = v; }
		public void SetRotate(VectorMask mask)    { Vector3 v = this.newVisualStatus.Rotate; mask.Copy(ref v); this.newVisualStatus.Rotate = v; }
		public void SetShift(VectorMask mask)     { Vector3 v = this.newVisualStatus.Shift; mask.Copy(ref v); this.newVisualStatus.Shift = v; }
		#endregion

		#region Getter
		public bool IsUpdate
		{
			// Non-short-circuit OR: true if forced or if any setter has run on new since its flag
			// was last cleared.
			get { return this.IsForcedUpdate | this.newVisualStatus.IsUpdate; }
		}

		public bool GetUpdateAnchor(out Vector3 value)
		{
			value = newVisualStatus.Anchor;
			// Always outputs the new value; the bool says whether it differs from the value kept
			// at the last Update, e.g. old (0,0,0) and new (1,0,0) give true.
			return (IsForcedUpdate || oldVisualStatus.Anchor != newVisualStatus.Anchor);
		}

		public bool GetUpdatePosition(out Vector3 value)
		{
			value = newVisualStatus.Position;
			return (IsForcedUpdate || oldVisualStatus.Position != newVisualStatus.Position);
		}

		public bool GetUpdateScale(out Vector3 value)
		{
			value = newVisualStatus.Scale;
			return (IsForcedUpdate || oldVisualStatus.Scale != newVisualStatus.Scale);
		}

		public bool GetUpdateRotate(out Vector3 value)
		{
			value = newVisualStatus.Rotate;
			return (IsForcedUpdate || oldVisualStatus.Rotate != newVisualStatus.Rotate);
		}

		public bool GetUpdateShift(out Vector3 value)
		{
			value = newVisualStatus.Shift;
			return (IsForcedUpdate || oldVisualStatus.Shift != newVisualStatus.Shift);
		}

		public bool GetUpdateColor(out Color32 value)
		{
			value = newVisualStatus.Color;
			// Both sides are converted to Color before comparing.
			return (IsForcedUpdate || (Color)oldVisualStatus.Color != (Color)newVisualStatus.Color);
		}

		public bool GetUpdateTone(out Color value)
		{
			value = newVisualStatus.Tone;
			return (IsForcedUpdate || oldVisualStatus.Tone != newVisualStatus.Tone);
		}

		public bool GetUpdateDisplay(out bool value)
		{
			value = newVisualStatus.IsDisplay;
			return (IsForcedUpdate || oldVisualStatus.IsDisplay != newVisualStatus.IsDisplay);
		}
		#endregion

		public virtual void Copy(CommonVisualStatusSet source)
		{
			// IsPosition3D, defaultVisualStatus and IsForcedUpdate are not copied.
			this.statusType = source.statusType;
			this.Name = source.Name;
			this.TargetName = source.TargetName;

			oldVisualStatus.Copy(source.oldVisualStatus);
			newVisualStatus.Copy(source.newVisualStatus);
		}

		public virtual void CopyNewOnly(CommonVisualStatusSet source)
		{
			// Leaves old untouched, so differences from this set's previous old state still show
			// up in GetUpdate*.
			newVisualStatus.Copy(source.newVisualStatus);
		}

		#region SaveData
		/// <summary>
		/// These key names must match across OnSaveData, OnLoadData, OnDebugData and
		/// GetSavePackKeys.
		/// </summary>
		const string strAnchor = "anchor";
		const string strPosition = "position";
		const string strScale = "scale";
		const string strRotate = "rotate";
		const string strShift = "shift";
		const string strColor = "color";
		const string strIsDisplay = "isDisplay";
		const string strTone = "tone";

		public override void OnSaveData(SaveBuffer saveBuffer)
		{
			base.OnSaveData(saveBuffer);

			// ScreenMag and Quaternion are not written; on load, setting Rotate rebuilds the
			// quaternion.
			var n = newVisualStatus;
			saveBuffer.SetFloatArray(strAnchor, n.Anchor.ToArray());
			saveBuffer.SetFloatArray(strPosition, n.Position.ToArray());
			saveBuffer.SetFloatArray(strScale, n.Scale.ToArray());
			saveBuffer.SetFloatArray(strRotate, n.Rotate.ToArray());
			saveBuffer.SetFloatArray(strShift, n.Shift.ToArray());
			saveBuffer.SetFloatArray(strTone, n.Tone.ToArray());
			saveBuffer.SetByteArray(strColor,    n.Color.ToArray());
			saveBuffer.SetBool(strIsDisplay, n.IsDisplay);
		}

		public override bool OnLoadData(SaveBuffer saveBuffer)
		{
			bool ret = base.OnLoadData(saveBuffer);

			var n = newVisualStatus;
			// Each assignment uses the setter, so new ends up with IsUpdate set.
			n.Anchor    = ((Vector3)default).FromArray(saveBuffer.GetFloatArray(strAnchor));
			n.Position  = ((Vector3)default).FromArray(saveBuffer.GetFloatArray(strPosition));
			n.Scale     = ((Vector3)default).FromArray(saveBuffer.GetFloatArray(strScale));
			n.Rotate    = ((Vector3)default).FromArray(saveBuffer.GetFloatArray(strRotate));
			n.Shift     = ((Vector3)default).FromArray(saveBuffer.GetFloatArray(strShift));
			n.Tone      = ((Color)default).FromArray(saveBuffer.GetFloatArray(strTone));
			n.Color     = ((Color32)default).FromArray(saveBuffer.GetByteArray(strColor));
			n.IsDisplay = saveBuffer.GetBool(strIsDisplay);

			//ロード直後無条件で更新できる用にoldに適用していく
			this.oldVisualStatus.CopyIfUpdated(this.newVisualStatus);
			// Makes old's visibility differ from new (loaded true leaves old false), so the
			// display comparison itself reports a change and not just the forced flag.
			this.oldVisualStatus.IsDisplay = !n.IsDisplay;
			this.ForcedUpdate();
			// The value reads here do not affect the returned result.
			return ret;
		}

		public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
		{
			base.OnDebugData(saveBuffer, text);

			var ns = this.newVisualStatus;
			text.Add("[CommonVisualStatusSet]");
			// Values are decoded from the buffer, not read from the live status, so the text shows
			// what was saved.
			text.Add("anchor : "+((Vector3)default).FromArray(saveBuffer.GetFloatArray(strAnchor)).ToString());
			text.Add("position : "+((Vector3)default).FromArray(saveBuffer.GetFloatArray(strPosition)).ToString());
			text.Add("scale : "+((Vector3)default).FromArray(saveBuffer.GetFloatArray(strScale)).ToString());
			text.Add("rotate : "+((Vector3)default).FromArray(saveBuffer.GetFloatArray(strRotate)).ToString());
			text.Add("shift : "+((Vector3)default).FromArray(saveBuffer.GetFloatArray(strShift)).ToString());
			text.Add("tone : "+((Color)default).FromArray(saveBuffer.GetFloatArray(strTone)).ToString());
			text.Add("color : "+((Color32)default).FromArray(saveBuffer.GetByteArray(strColor)).ToString());
			text.Add("isDisplay : "+saveBuffer.GetBool(strIsDisplay).ToString());
		}

		public override List<string> GetSavePackKeys()
		{
			// Appends to the base keys; a subclass override can append its own in turn.
			var keys = base.GetSavePackKeys();
			keys.AddRange(new string[]{
			strAnchor,strPosition,strScale,strRotate,
			strShift,strColor,strIsDisplay,strTone});

			return keys;
		}
		#endregion
	}
}
