/*
 * Holds a sound volume and an autoClose flag, reset to 1.0 and false on construction, with one
 * shared static default instance.
 */
using UnityEngine;

namespace DalraDor.Status
{
	public class SoundStatus : CsStatus
	{
		public SoundStatus()
		{
			Initialize();
		}

		static SoundStatus DefaultSoundStatus = new SoundStatus();
		public override CsStatus GetDefaultStatus() => DefaultSoundStatus;

		public float Volume { get; set; }
		public bool autoClose { get; set; }

		public void Initialize()
		{
			Volume = 1.0f;
			autoClose = false;
		}
	}
}
