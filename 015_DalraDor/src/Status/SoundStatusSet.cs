/*
 * Tracks a sound's status as a previous and a current SoundStatus, held in the base class's
 * oldStatus and newStatus, plus a default snapshot. Callers change the current values, ask
 * GetUpdateVolume whether the volume changed, then call Update to make the current values the
 * previous ones.
 */
using UnityEngine;
using DalraDor;
using DalraDor.Utility;

namespace DalraDor.Status
{
	public class SoundStatusSet : CsStatusSet
	{
		public SoundStatus oldSoundStatus
		{
			get { return (SoundStatus)oldStatus; }
			set { oldStatus = value; }
		}
		public SoundStatus newSoundStatus
		{
			get { return (SoundStatus)newStatus; }
			set { newStatus = value; }
		}

		public SoundStatus defaultSoundStatus { get; protected set; }
		public SoundStatus Now { get { return newSoundStatus; } }
		public SoundStatus Old { get { return oldSoundStatus; } }
		/// <summary>
		/// True until the first Update, so the first GetUpdateVolume reports a change even when
		/// both volumes are equal; Clear does not set it back.
		/// </summary>
		protected bool IsFirstSoundStatus =true;

		public SoundStatusSet()
		{
			oldSoundStatus = new SoundStatus();
			newSoundStatus = new SoundStatus();
			defaultSoundStatus = new SoundStatus();
		}

		public void SetDefault()
		{
			defaultSoundStatus.Copy(newSoundStatus);
		}

		public void Clear()
		{
			oldSoundStatus.Copy(defaultSoundStatus);
			newSoundStatus.Copy(defaultSoundStatus);
        }

        public virtual void Update()
		{
			oldSoundStatus.Copy(newSoundStatus);
			IsFirstSoundStatus = false;
		}

		public void SetVolume(float value)
		{
			newSoundStatus.Volume = value;
		}
		public bool GetUpdateVolume(out float value)
		{
			value = newSoundStatus.Volume;
			return IsFirstSoundStatus | (oldSoundStatus.Volume != newSoundStatus.Volume);
		}


		public virtual void Copy(SoundStatusSet source)
		{
			// Only the old and new statuses are copied; the default snapshot and
			// IsFirstSoundStatus keep their values.
			oldSoundStatus.Copy(source.oldSoundStatus);
			newSoundStatus.Copy(source.newSoundStatus);
		}
	}
}
