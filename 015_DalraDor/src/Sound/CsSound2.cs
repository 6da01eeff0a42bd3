/*
 * Binds a CsSound to a channel in the AudioManager singleton and uses soundID as the channel
 * handle. Load stops any previous channel and opens a new one with a mixer chosen by GetMixerName;
 * Play then restarts it with the current loop setting. Each UpdateMotion pushes changed status
 * into the channel, and once the channel stops or autoClose is set, it closes the channel and
 * resets the sound.
 */
using DalraDor.Config;
using DalraDor.File;
using UnityEngine;

namespace DalraDor.Sound
{
	public class CsSound2 : CsSound
	{
		protected enum SoundType
		{
			BGM,
			SE,
			SYSSE,
			VOICE,
		};

		protected enum VolumeType
		{
			Config,
			Master,
		};

		private SoundType soundType;
		private VolumeType volumeType;
		public bool IsEndStop { get; set; }
		private bool needRelease;
		/// <summary>
		/// The value is always stored, so a later Load or Play uses it; it reaches an open channel
		/// at once only when soundID is valid.
		/// </summary>
		public bool IsLoop
		{
			get => loopSound;

			set
			{
				if (soundID >= 0)
				{
					audioManager.Loop(soundID, value);
				}
				loopSound = value;
			}
		}


		readonly AudioManager audioManager;
		private string groupName = "";

		public CsSound2()
		{
			audioManager = SingletonMonoBehaviour<AudioManager>.Instance;
		}

		public override void Dispose()
		{
			// The channel is closed on disposal only when IsEndStop is set.
			if (soundID >= 0
				&& IsEndStop == true)
			{
				audioManager.Close(soundID);
			}

			base.Dispose();
		}

		public override bool UpdateMotion(float deltaTime)
		{
			var ret = base.UpdateMotion(deltaTime);
			if (ret)
			{
				// ApplyStatus runs whenever the motion reports a change, whatever UpdateStatus
				// returns.
				UpdateStatus();
				audioManager.ApplyStatus(soundID, Status);
			}

			// When playback has ended (a paused channel still plays) or autoClose is set, the
			// channel is closed and the state is reset on the same update.
			if ((audioManager.IsPlay(soundID) == false)
				|| (Status.autoClose))
			{
				Stop();
				SetClosed();
			}

			return ret;
		}

		public override bool IsPlay()
		{
			if (base.IsPlay() == true
				&& audioManager.IsPlay(soundID))
			{
				return true;
			}

			return false;
		}

		public void Play()
		{
			if (soundID < 0)
			{
				return;
			}

			// Stop, loop setup and Play run in this order; Play gets the inverse of IsEndStop as
			// its second argument.
			audioManager.Stop(soundID);
			audioManager.Loop(soundID, IsLoop);
			audioManager.Play(soundID, !(IsEndStop));
		}

		public void Stop()
		{
			if (soundID >= 0)
			{
				audioManager.Stop(soundID);
				audioManager.Close(soundID);
				// Resetting the id to -1 keeps later Stop, Dispose and IsLoop calls away from the
				// released handle.
				soundID = -1;
			}
			Status.autoClose = false;
		}

		public void LoadBgm(string file, bool isLoop)
		{
			groupName = "";
			IsLoop = isLoop;
			return;
		}

		public void Load(string file)
		{
			Stop();

			if (string.IsNullOrEmpty(file))
			{
				return;
			}

			// Open takes IsLoop, so the loop flag must be set before Load, as LoadBgm does.
			soundID = audioManager.Open(groupName, file, GetMixerName(file), IsLoop);
		}

		protected string GetMixerName(string file)
		{
			string mixerName = null;

			if (string.IsNullOrEmpty(groupName))
			{
				// With no group, Config picks a per-type mixer (for example VOICE gives "pcm 9")
				// and any other volume type gives "master".
				if (volumeType == VolumeType.Config)
				{
					switch (soundType)
					{
						case SoundType.BGM:
							mixerName = "bgm 0";
							break;
						case SoundType.SE:
							mixerName = "se 9";
							break;
						case SoundType.SYSSE:
							mixerName = "se 9";
							break;
						case SoundType.VOICE:
							mixerName = "pcm 9";
							break;
					}
				}
				else
				{
					mixerName = "master";
				}
			}
			else
			{
				// ヒットしなかった場合はやはりnull
				mixerName = ConfigData.Instance.Sound.SearchMixerFromFilename(groupName, file);
			}

			// When nothing was found, the group name itself becomes the mixer name.
			if (string.IsNullOrEmpty(mixerName))
			{
				mixerName = groupName;
			}

			return mixerName;
		}
	}
}
