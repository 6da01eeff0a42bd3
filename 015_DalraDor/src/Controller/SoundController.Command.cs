/*
 * Script commands for sounds, each addressed by a string key in the shared SoundManager. Each
 * command works on two sides: the CsSound entry, which holds per-key state such as volume, motion,
 * pause and loop flags, and the AudioManager handle named by its soundID. CommandCreate or
 * CommandPreLoad must put an entry under a key before load, play, volume or motion commands on
 * that key have any effect, since those return early on a null entry. Loading routes the sound to
 * a mixer from the sound configuration unless the file is a sound script name.
 */
using DalraDor.Sound;
using DalraDor.Config;
using DalraDor.File;
using static DalraDor.Platform;

namespace DalraDor.Controller
{
	partial class SoundController
	{
		/// <summary>
		/// 作成
		/// </summary>
		public void CommandCreate(string key)
		{
			// An existing entry is kept as it is, so creating an already used key does not reset
			// its state.
			if (null != soundManager[key])
				return;

			soundManager[key] = new CsSound();
		}

		/// <summary>
		/// 指定グループを削除
		/// </summary>
		public void CommandClearAll(SoundType type)
		{
			// Clears every key SoundManager lists for the type. Clearing closes the AudioManager
			// handle and marks the entry closed, but leaves it registered.
			foreach (var key in soundManager.GetTypeKeys(type))
			{
				this.CommandClear(key);
			}
		}

		/// <summary>
		/// 全クリア
		/// </summary>
		public void CommandClearAll()
		{
			foreach (var key in soundManager.Keys)
			{
				this.CommandClear(key);
			}
		}

		/// <summary>
		/// 指定キーを削除
		/// </summary>
		/// <param name="key"></param>
		public void CommandClear(string key)
		{
			var sound = soundManager[key];

			ClearSound(sound);
		}

		/// <summary>
		/// 音量設定
		/// </summary>
		/// <param name="key"></param>
		/// <param name="volume"></param>
		public void CommandVol(string key, float volume)
		{
			var sound = soundManager[key];

			if (sound != null)
			{
				// Volume is set on both sides: the playing handle changes now, and the entry keeps
				// the value that CommandPlay later pushes.
				soundSystem.SetVolume(sound.soundID, volume);

				sound.SetVolume(volume);
			}
		}

		/// <summary>
		/// フェード
		/// </summary>
		/// <param name="key"></param>
		/// <param name="time"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		public void CommandFade(string key, float time, int start, int end)
		{
			var sound = soundManager[key];

			if (sound != null)
			{
				// The fade motion, as a script's fade: the time in frames (60 a second), the
				// start and end volumes in percent.
				sound.SetMotion(new[] { "fade", time.ToString(System.Globalization.CultureInfo.InvariantCulture), start.ToString(), end.ToString() });
			}
		}

		/// <summary>
		/// 緩やかに停止
		/// </summary>
		/// <param name="key"></param>
		public void CommandEnd(string key, float time)
		{
			var sound = soundManager[key];

			if (sound != null)
			{
				// Only the entry is flagged here, and no AudioManager call is made.
				sound.SetEndFlag(time);
			}
		}

		/// <summary>
		/// シームレスループのジャンプ
		/// </summary>
		/// <param name="key"></param>
		public void CommandJoin(string key)
		{
			var sound = soundManager[key];

			if (sound != null)
			{
				soundSystem.Join(sound.soundID);
			}
		}

		public void CommandMotion(string key, string motionParam)
		{
			var sound = soundManager[key];

			if (sound != null)
			{
				sound.SetMotion(motionParam);
			}
		}

		public bool CommandIsPlay(SoundType type)
		{
			foreach (var key in soundManager.GetTypeKeys(type))
			{
				if (this.CommandIsPlay(key))
					return true;
			}

			return false;
		}

		public bool CommandIsPlay(string key)
		{
			// Unlike the other commands, this checks ContainsKey first and treats a null key as
			// not playing; the answer comes from the entry, not from AudioManager.
			if (null != key && soundManager.ContainsKey(key))
			{
				var sound = soundManager[key];

				if (null != sound)
				{
					return sound.IsPlay();
				}
			}

			return false;
		}

		/// <summary>
		/// ロードをサウンドシステム用に変換
		/// </summary>
		private string ConvertForSoundTag(string name)
		{
			switch (name)
			{
				case "bgm":
					return "bgm";

				case "se":
					return "se";

				case "pcm":
					return "pcm";
			}

			return name;
		}

		/// <summary>
		/// ファイル読み込み
		/// </summary>
		public void CommandLoad(string key, string fileName, bool loop, bool useDefMixer)
		{
			// The tag is the sound configuration's label for this file name, and it is passed to
			// both the mixer lookup and AudioManager.Open.
			var tag = ConfigData.Instance.Sound.SearchLabelFromFilename(fileName);

			CommandLoad(tag, key, fileName, loop, useDefMixer);
		}
		public void CommandLoad(string tag, string key, string fileName, bool loop, bool useDefMixer)
		{
			var sound = soundManager[key];

			if (sound == null)
				return;

			sound.loopSound = loop;

			var config = ConfigData.Instance.Sound;

			// The key itself is the default mixer source. A file that is not a sound script may be
			// routed to a mixer found in the configuration, except when that lookup gives empty or
			// "master", which keep the key.
			var mixerSource = key;
			if (false == soundSystem.IsSoundScriptName(fileName))
			{
				var mixer = config.SearchMixerFromFilename(tag, fileName);

				if (!string.IsNullOrEmpty(mixer) && mixer != "master")
				{
					mixerSource = mixer;
				}
			}

			var soundID = soundSystem.Open(tag, fileName, mixerSource, loop);

			// The pause flag is captured before SetLoaded and reapplied with Pause after it, so a
			// paused entry stays paused across a reload.
			bool isPause = sound.IsPause;

			sound.SetLoaded(soundID, fileName);

			if (isPause)
				sound.Pause();
		}

		/// <summary>
		/// プリロード
		/// </summary>
		/// <param name="key"></param>
		/// <param name="fileName"></param>
		/// <param name="loop"></param>
		/// <param name="useDefMixer"></param>
		public void CommandPreLoad(string key, string fileName, bool loop, bool useDefMixer)
		{
			// The first space-separated word of the key is used as the tag: key "se 01" gives tag
			// "se".
			var tags = key.Split(' ');
			if (key.Length == 0)
				return;

			CommandPreLoad(tags[0], key, fileName, loop, useDefMixer);
		}
		public void CommandPreLoad(string tag, string key, string fileName, bool loop, bool useDefMixer)
		{
			// Preload creates an entry when none exists and stores it under the key at the end; it
			// does not open an AudioManager handle.
			var sound = soundManager[key];
			if (sound == null)
			{
				sound = new CsSound();
			}

			sound.loopSound = loop;

			var config = ConfigData.Instance.Sound;

			var mixerSource = key;
			if (false == soundSystem.IsSoundScriptName(fileName))
			{
				var mixer = config.SearchMixerFromFilename(tag, fileName);

				if (!string.IsNullOrEmpty(mixer) && mixer != "master")
				{
					mixerSource = mixer;
				}
			}

			sound.PreLoad(fileName);

			//入れ替え
			soundManager[key] = sound;
		}

		/// <summary>
		/// 再生
		/// </summary>
		/// <param name="key"></param>
		public void CommandPlay(string key)
		{
			var sound = soundManager[key];
			if (sound == null) return;

			// The entry's stored volume is pushed to the handle before starting, so a volume set
			// while stopped takes effect on play.
			soundSystem.SetVolume(sound.soundID, sound.Status.Volume);

			soundSystem.Play(sound.soundID, true);
		}

		/// <summary>
		/// 一時停止
		/// </summary>
		/// <param name="key"></param>
		public void CommandPause(string key)
		{
			var sound = soundManager[key];
			if (sound == null) return;

			sound.Pause();

			soundSystem.Pause(sound.soundID);
		}

		/// <summary>
		/// 再開
		/// </summary>
		/// <param name="key"></param>
		public void CommandReplay(string key)
		{
			var sound = soundManager[key];
			if (sound == null) return;

			// The entry is resumed first, and the AudioManager handle only when the entry then
			// reports playing.
			sound.Replay();

			if (sound.IsPlay())
			{
				soundSystem.Replay(sound.soundID);
			}
		}

		/// <summary>
		/// システム一時停止
		/// </summary>
		/// <param name="key"></param>
		public void CommandPauseFromSys(string key)
		{
			var sound = soundManager[key];
			if (sound == null) return;

			// The system pause pair uses different entry calls from the script pause pair, but the
			// same AudioManager calls.
			sound.PauseFromSys();

			soundSystem.Pause(sound.soundID);
		}

		/// <summary>
		/// システム再開
		/// </summary>
		/// <param name="key"></param>
		public void CommandReplayFromSys(string key)
		{
			var sound = soundManager[key];
			if (sound == null) return;

			sound.ReplayFromSys();

			if (sound.IsPlay())
			{
				soundSystem.Replay(sound.soundID);
			}
		}

		public void CommandClear(string[] keys)
		{
			foreach (var it in keys)
				CommandClear(it);
		}

		public void CommandVol(string[] keys, float volume)
		{
			foreach (var it in keys)
				CommandVol(it, volume);
		}
	}
}
