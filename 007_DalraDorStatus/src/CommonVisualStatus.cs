/*
 * Holds one visual state (anchor, position, scale, rotation, shift, colour, tone, visibility,
 * screen magnification) and marks itself updated whenever a property setter runs. Copy writes
 * fields directly without raising that flag. CopyIfUpdated also clears the source's flag, which is
 * how a status set moves its new state into its old state once a round of change detection is
 * done.
 */
using UnityEngine;

namespace DalraDor.Status
{
	public class CommonVisualStatus : CsStatus
	{
		private Vector3 anchor;
		private Vector3 position;
		private Vector3 scale;
		private Vector3 rotate;
		/// <summary>
		/// Rebuilt from rotate by the Rotate setter, but it can also be set directly through
		/// Quaternion, and the two are not kept in step after that.
		/// </summary>
		private Quaternion quaternion;
		private Vector3 shift;
		private Color32 color;
		private bool isDisplay;
		private Color tone;
		private Vector3 screenMag;

		public Vector3 Anchor
		{
			get { return this.anchor; }
			set { this.anchor = value; SetUpdate(); }
		}

		public Vector3 Position
		{
			get { return this.position; }
			set { this.position = value; SetUpdate(); }
		}
		
		public Vector3 Scale
		{
			get { return this.scale; }
			set { this.scale = value; SetUpdate(); }
		}
		
		public Vector3 Rotate
		{
			get { return this.rotate; }
			set
			{
				this.rotate = value;
				SetUpdate();

				try
				{
					// Composed as X about right, then Y about up, then Z about back, so Z turns
					// the opposite way to a rotation about Vector3.forward.
					this.quaternion = Quaternion.AngleAxis(rotate.x, Vector3.right);
					this.quaternion *= Quaternion.AngleAxis(rotate.y, Vector3.up);
					this.quaternion *= Quaternion.AngleAxis(rotate.z, Vector3.back);
				}
				catch {}
			}
		}

		public Quaternion Quaternion
		{
			get { return this.quaternion; }
			set { this.quaternion = value; SetUpdate(); }
		}

		public Vector3 Shift
		{
			get { return this.shift; }
			set { this.shift = value; SetUpdate(); }
		}

		public Color32 Color
		{
			get { return this.color; }
			set { this.color = value; SetUpdate(); }
		}


		public bool IsDisplay
		{
			get { return this.isDisplay; }
			set { this.isDisplay = value; SetUpdate(); }
		}

		public Color Tone
		{
			get { return this.tone; }
			set { this.tone = value; SetUpdate(); }
		}

		public float ScreenMag
		{
			get { return this.screenMag.x; }
			// Y follows X and Z is pinned to 1, so ScreenMag = 2 stores (2,2,1); unlike the other
			// setters this one does not call SetUpdate.
			set { this.screenMag.x = value; this.screenMag.y = value; this.screenMag.z = 1f; }
		}

		public CommonVisualStatus()
		{
			this.Initialize();
		}

		public virtual void Initialize()
		{
			// Each assignment goes through its setter, so a freshly initialised status reports
			// IsUpdate as true.
			this.Anchor   = Vector3.zero;
			this.Position = Vector3.zero;
			this.Scale    = Vector3.one;
			this.Rotate   = Vector3.zero;
			this.Shift    = Vector3.zero;

			this.Color    = new Color32(255,255,255,255);
			this.IsDisplay = true;
			this.Tone     = new Color(1,1,1,1);
			this.ScreenMag = 1f;
		}

		/// <summary>
		/// ステータスコピー
		/// </summary>
		public override void Copy(CsStatus sourceStatus)
		{
			base.Copy(sourceStatus);

			// A source of an unrelated type leaves this status unchanged apart from base.Copy.
			var source = sourceStatus as CommonVisualStatus;
			if(source != null)
			{
				// Fields are assigned directly, so copying never marks this status as updated.
				if(anchor != source.anchor) anchor = source.anchor;
				if(position != source.position) position = source.position;
				if(scale != source.scale) scale	= source.scale;
				if(rotate != source.rotate) rotate = source.rotate;
				if(this.quaternion != source.quaternion) quaternion = source.quaternion;
				if(shift != source.shift) shift = source.shift;
				if(this.color.Equals(source.color) == false) color = source.color;
				if(tone != source.tone) tone = source.tone;
				if(isDisplay != source.isDisplay) isDisplay = source.isDisplay;

				if(screenMag != source.screenMag) screenMag = source.screenMag;
			}
		}

		/// <summary>
		/// ステータスを最後に適用してしまった場合はリセットする
		/// </summary>
		public void CopyIfUpdated(CsStatus sourceStatus)
		{
			this.Copy(sourceStatus);
			// Copies unconditionally, then clears the source's IsUpdate so the next change to the
			// source can be seen again.
			sourceStatus.ResetUpdate();
		}
	}
}
