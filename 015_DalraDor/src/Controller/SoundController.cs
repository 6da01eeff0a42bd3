/*
 * Singleton that drives keyed sounds by pairing the shared SoundManager of CsSound entries with
 * the AudioManager that plays them; the Command partial adds the script commands. Update is the
 * per-frame step: it advances each entry's motion, pushes a changed volume to the playback handle,
 * and closes entries whose handle has stopped while the entry still counts as playing. SetTag
 * remembers one key so GetElapsedTime can report that sound's position.
 */
using UnityEngine;
using DalraDor.Sound;
using DalraDor.Config;
using DalraDor.File;
using static DalraDor.Platform;

namespace DalraDor.Controller
{
	/// <summary>
	/// サウンドの制御
	/// </summary>
	partial class SoundController : SingletonClass<SoundController>
	{
		/// <summary>
		/// SoundSystem取得
		/// </summary>
		AudioManager soundSystem = SingletonMonoBehaviour<AudioManager>.Instance;

		/// <summary>
		/// マネージャ取得
		/// </summary>
		SoundManager soundManager = KeyManager<SoundManager, CsSound>.Instance;

		/// <summary>
		/// タグ
		/// </summary>
		private SoundTag soundTag = null;

		/// <summary>
		/// タグのキー
		/// </summary>
		private string soundTagKey = null;

		/// <summary>
		/// 初期化処理
		/// </summary>
		public void Initialize()
		{
		}

		/// <summary>
		/// サウンドを削除
		/// </summary>
		private void ClearSound(CsSound sound)
		{
			if (sound != null)
			{
				// Closes the handle first, then marks the entry closed, and the entry stays in the
				// manager for reuse.
				soundSystem.Close(sound.soundID);
				sound.SetClosed();
			}
		}

		/// <summary>
		/// キーからCsSoundインスタンスを取得
		/// </summary>
		public CsSound GetSoundFromKey(string key)
		{
			return soundManager[key];
		}

		/// <summary>
		/// コマンド制御用のタグを設定
		/// </summary>
		/// <param name="key"></param>
		/// <param name="tag"></param>
		public void SetTag(string key, SoundTag tag)
		{
			// A tag is stored only for a key that already has an entry; otherwise the previous tag
			// stays.
			if (null == soundManager[key])
				return;

			this.soundTag = tag;
			this.soundTagKey = key;
		}

		/// <summary>
		/// サウンド経過時間
		/// </summary>
		/// <returns></returns>
		public float GetElapsedTime()
		{
			// Returns 0 until SetTag has succeeded, or when the tagged key no longer has an entry.
			if (soundTagKey == null || soundTag == null)
				return 0;

			var tag = soundManager[soundTagKey];

			if (null == tag)
				return 0;

			return soundSystem.GetElapsedTime(tag.soundID);
		}

		/// <summary>
		/// サウンドの更新
		/// </summary>
		public void Update(float deltaTime)
		{
			foreach (var it in soundManager.Values)
			{
				if (it != null)
				{
					it.UpdateMotion(deltaTime);
					UpdateStatus(it);

					// An entry that still counts as playing while AudioManager reports its handle
					// stopped has finished on its own, so it is closed here.
					if (it.IsPlay() && !soundSystem.IsPlay(it.soundID))
					{
						ClearSound(it);
					}
				}
			}
		}

		/// <summary>
		/// サウンドの更新
		/// </summary>
		private void UpdateStatus(CsSound sound)
		{
			// AudioManager gets a volume call only when the entry's UpdateStatus returns true.
			if (sound.UpdateStatus())
			{
				soundSystem.SetVolume(sound.soundID, sound.Status.Volume);
			}
		}

		/// <summary>
		/// 自動解放キーの検査
		/// </summary>
		public void CheckAutoClose()
		{
			foreach (var it in soundManager.Values)
			{
				if (it == null)
				{
					ClearSound(it);
					continue;
				}

				if (it.Status.autoClose)
				{
					ClearSound(it);
				}
			}
		}

		/// <summary>
		/// モーションの終了
		/// </summary>
		public void TerminateOneshotMotion()
		{
			foreach (var it in soundManager.Values)
			{
				if (it != null && !it.IsIncludeContinuation)
				{
					// A zero-time update runs both before and after TerminateMotion, then the
					// motion list is cleared and the volume pushed. Entries with a continuation
					// motion are skipped.
					it.UpdateMotion(0);

					it.TerminateMotion();
					it.UpdateMotion(0);

					it.ClearMotion();

					UpdateStatus(it);
				}
			}
		}

		/// <summary>
		/// 音声のLPB取得
		/// </summary>
		public byte[] GetLPBTable(string key)
		{
			var sound = soundManager[key];

			// The table getters return null for a key without an entry, and otherwise pass
			// AudioManager's result through unchanged.
			if (sound == null)
				return null;

			return soundSystem.GetLPBTable(sound.soundID);
		}

		/// <summary>
		/// 音声のDBT取得
		/// </summary>
		public byte[] GetDBTTable(string key)
		{
			var sound = soundManager[key];
			if (sound == null)
				return null;

			return soundSystem.GetDBTTable(sound.soundID);
		}

		/// <summary>
		/// 音声のPLV取得
		/// </summary>
		public byte[] GetPLVTable(string key)
		{
			var sound = soundManager[key];
			if (sound == null)
				return null;

			return soundSystem.GetPLVTable(sound.soundID);
		}

		/// <summary>
		/// 音声のCSV取得
		/// </summary>
		public string GetCSVTable(string key)
		{
			var sound = soundManager[key];
			if (sound == null)
				return null;

			return soundSystem.GetCSVTable(sound.soundID);
		}

		/// <summary>
		/// SEの再生経過時間
		/// </summary>
		public float GetPlayedTime(string key)
		{
			var sound = soundManager[key];

			if (sound == null)
				return 0;

			// Returns 0 for a missing entry but -1 for an entry whose soundID is -1, so callers
			// can tell the two apart.
			if (sound.soundID == -1)
				return -1;

			return soundSystem.GetPlayedTime(sound.soundID);
		}
	}
}
