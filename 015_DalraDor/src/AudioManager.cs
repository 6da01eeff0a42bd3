/*
 * Owns every open sound as a SoundNode keyed by an integer channel ID. Each node wraps an
 * AudioPlayer that is parented under one shared GameObject and routed to a group of the mixer
 * loaded in Awake. Callers Open a sound to get an ID, where 0 means failure, then Play, Stop,
 * Pause or query it by that ID; Close, or auto-close in Update, disposes the player and drops the
 * entry. Volume combines the per-node user volume with the sound config and is written to the
 * mixer as an exposed parameter in decibels. Each frame Update decodes every player, advances play
 * time and fades, closes finished auto-close sounds, and ducks other nodes while a voice plays,
 * restoring them afterward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalraDor.File;
using DalraDor.Sound;
using DalraDor.Status;
using DalraDor.Config;
using UnityEngine;
using UnityEngine.Audio;

namespace DalraDor
{
	//! マネージャクラス：サウンド
	public class AudioManager : SingletonMonoBehaviour<AudioManager>
	{
		/// <summary>
		/// Per-channel state: the player, the user volume, config values cached by ApplyConfig, the
		/// fade that Update drives, and the single side table found at Open.
		/// </summary>
		public class SoundNode
		{
			internal AudioPlayer audioPlayer = null;
			internal string soundName = null;
			internal float volume;			// ユーザー音量の設定（ゲーム互換性）
			/// <summary>
			/// Linear volume last written to the mixer; fades start from it, and ApplyVolume or
			/// Update overwrite it.
			/// </summary>
			internal float realVolume = 0f;

			internal bool isVoice = false;			// ボイス属性のサウンドか.
			internal bool autoClose = false;		// 再生が終わったら自動的にサウンドを削除する.
			internal bool preClose = false;			// サウンドの削除要求.

			// コンフィグの状態を保持する.
			internal float configVolume;		// コンフィグでの音量の設定.
			internal bool configEnablePlay;		// コンフィグで再生可能かどうか.
			internal float configVoicePlayingRatio;	// ボイス再生中の音量比率.
			internal bool configMute = false;		// ミュートの状態.

			// フェード効果をサポートする為に利用.
			internal bool fade = false;
			/// <summary>
			/// A fade runs from fadeStartVolume to fadeTargeVolume over fadeTime seconds; Update
			/// advances fadePassTime and clears fade when it reaches fadeTime.
			/// </summary>
			internal float fadeStartVolume = 0f;
			internal float fadeTargeVolume = 0f;
			internal float fadeTime = 0f;
			internal float fadePassTime = 0f;

			internal string soundLabel = null;
			internal float playElapsedTime = 0f;

			/// <summary>
			/// Name of the exposed mixer parameter that volume is written to; null skips mixer
			/// writes.
			/// </summary>
			internal string mixerID = null;
			internal int channelID = 0;

			internal float stopDelay;

			//! テーブルのデータを保持.
			internal byte[] lpbTable = null;
			/// <summary>
			/// At most one of these four tables is non-null after Open, because they are looked up
			/// in lpb, dbt, plv, csv order and the lookup stops at the first one found.
			/// </summary>
			internal byte[] dbtTable = null;
			internal byte[] plvTable = null;
			internal string csvTable = null;
		}


		/// <summary>
		/// True only when a player exists and reports Playing; a node without a player counts as
		/// stopped.
		/// </summary>
		private bool IsPlay(SoundNode sn)
		{
			if (sn.audioPlayer != null)
			{
				if (sn.audioPlayer.Playing)
				{
					return true;
				}
			}

			return false;
		}

		private bool IsPause(SoundNode sn)
		{
			if (sn.audioPlayer != null)
			{
				if (sn.audioPlayer.Paused)
				{
					return true;
				}
			}

			return false;
		}

        //------------------------------------------
        // プロパティ
        //------------------------------------------

        public AudioMixer audioMixer { get; private set; }
		
        /// <summary>
        /// サウンドマネージャの初期化.
		/// </summary>
        public void Initialize()
		{
			// Only one parent object is created, even if Initialize is called again.
			if (parentAudioSource == null)
			{
				parentAudioSource = new GameObject("AudioSource");
			}

			const string mixerName = "Effekseer";
			// GetMixer dereferences audioMixer, which Awake loads, so Initialize must run after
			// Awake.
			var voiceMixer = GetMixer(mixerName);
			var isEx = voiceMixer != null;
		}

		/// <summary>
		/// ミキサを検索して取り出す.
	/// </summary>
		public AudioMixerGroup GetMixer(string name)
		{
			// FindMatchingGroups can return several groups for one name; the loop keeps the first
			// whose name length equals the request, so a request for "Voice" skips "VoiceSub". The
			// result is null when nothing matches.
			var group = audioMixer.FindMatchingGroups(name);
			AudioMixerGroup mixer = null;
			if (group.Length != 0)
			{
				foreach (var g in group)
				{
					if (g.name.Length == name.Length)
					{
						mixer = g;
						break;
					}
				}
			}
			return mixer;
		}

		//==========================================
		// サウンドの解放メソッド
		//==========================================

		/// <summary>
        /// サウンド名がスクリプト名であるかを調べる.
		/// </summary>
        public bool IsSoundScriptName(string name)
		{
			// A leading % marks a script name: "%abc" is one, while "%" alone and "abc" are not.
			if (name.Length > 1 && name[0] == '%')
			{
				return true;
			}
			return false;
		}

		/// <summary>
        /// スクリプト名からスクリプト名のみを取り出す.
		/// </summary>
        public string GetScriptName(string name)
		{
			// Strips only the leading %, so "%abc" becomes "abc"; other names come back unchanged.
			if (IsSoundScriptName(name))
			{
				name = name.Substring(1);
			}
			return name;
		}

		/// <summary>
		/// サウンドをオープンする.
		/// </summary>
		public int Open(string label, string name, string mixerID, bool loop)
		{
			//! サウンドID.
			int id = nextID;
			// IDs start at 1 and only increase, so 0 is free to signal failure and IDs are not
			// reused within a run.
			++nextID;

			// サウンドの識別子生成.
			var soundNode = new SoundNode();
			soundNode.soundLabel = label;
			soundNode.soundName = name;

			// ファイルから検索する場合の処理.
			var isScriptName = false;
			// The % is stripped before opening and before the side tables are looked up, but
			// soundName keeps the original text for config lookups.
			if (IsSoundScriptName(name))
			{
				isScriptName = true;
				name = GetScriptName(name);
			}

			// 音声ファイルマネージャを作成.
			// soundFileManagerを共通にすることで音声ファイルの再利用を可能にしている.
			soundNode.audioPlayer = new AudioPlayer(soundFileManager, loopPointList);

			// 最初に、オーディオミキサを設定しておく.
			// つまり、ミキサ下にアサインしておくわけだ.
			soundNode.audioPlayer.SetAudioMixer(audioMixer, mixerID);
			// The player's object is placed under the shared parent and named "<mixerID> :
			// <name>", for example "BGM : track01".
			soundNode.audioPlayer.SetParentGameObject(parentAudioSource.transform);
			soundNode.audioPlayer.SetObjectName(mixerID + " : " + name);

			// サウンドから展開するか、データから展開するか.
			if (isScriptName)
			{
				if (!soundNode.audioPlayer.OpenFromScript(label, name))
				{
					// On failure the ID is consumed but nothing is added to channelMap, so later
					// calls with that ID do nothing.
					return 0;
				}
			}
			else
			{
				if (!soundNode.audioPlayer.OpenFromSound(label, name, loop))
				{
					return 0;
				}
			}
			soundNode.audioPlayer.Loop = loop;
			soundNode.mixerID = mixerID;
			soundNode.channelID = id;

			// The node must be in channelMap before IsVoice runs below, since IsVoice looks the ID
			// up there.
			channelMap.Add(id, soundNode);

			// 転断なし、テーブルなしの初期化.
			soundNode.volume = 1f;
			soundNode.isVoice = IsVoice(id);
			soundNode.autoClose = false;
			soundNode.preClose = false;

			// フェードの初期化.
			soundNode.fade = false;

			// テーブル本体データのバッファ参照を解除.
			soundNode.lpbTable = null;
			soundNode.dbtTable = null;
			soundNode.plvTable = null;
			soundNode.csvTable = null;

			// ループポイント情報を本体から読み込む.
			soundNode.lpbTable = LoadLPBTable(label, name);

			// Side tables are tried in the order lpb, dbt, plv, then vol.csv, stopping at the
			// first one found.
			if (soundNode.lpbTable == null)
			{
				soundNode.dbtTable = LoadDBTTable(label, name);
				if (soundNode.dbtTable == null)
				{
					soundNode.plvTable = LoadPLVTable(label, name);
					if (soundNode.plvTable == null)
					{
						soundNode.csvTable = LoadCSVTable(label, name);
					}
				}
			}

			return id;
		}

		/// <summary>
		/// サウンドを削除する.
		/// </summary>
		public void Close(int id)
		{
			// Stop runs before Dispose; an unknown ID is ignored by both steps.
			Stop(id);

			// サウンドの削除処理.
			if (channelMap.ContainsKey(id))
			{
				channelMap[id].audioPlayer.Dispose();
				channelMap.Remove(id);
			}
		}

		/// <summary>
		/// すべてのサウンドを削除する.
		/// </summary>
		public void CloseAll()
		{
			// Entries are stopped and disposed inside the loop and removed together afterward,
			// since removing inside a foreach over the dictionary would throw.
			foreach (var sn in channelMap)
			{
				Stop(sn.Key);
				sn.Value.audioPlayer.Dispose();
			}
			channelMap.Clear();
		}

		/// <summary>
		/// サウンドをプレイする.
		/// </summary>
		public bool Play(int id, bool autoclose = true)
		{
			// Returns false without playing for an unknown ID, or when the config disables this
			// label and name.
			if (!channelMap.ContainsKey(id))
			{
				return false;
			}

			if (!IsEnablePlay(id))
			{
				return false;
			}

			//! (再生時に、再設定しても良いのだが、敢えて再生音量を落とす).
			var sn = channelMap[id];
			// ApplyConfig already ends by calling ApplyVolume, so the volume is current even if
			// the config changed since Open.
			ApplyConfig(sn);
			ApplyVolume(sn);

			// 停止遅延をリセット.
			sn.stopDelay = 1;

			// サウンドを再生する.
			if (sn.audioPlayer != null)
			{
				sn.audioPlayer.Play();
			}

			// ボイスの再生を行ったので、サウンドとしてはボイスの状態を設定する.
			if (sn.isVoice || sn.configVoicePlayingRatio != 1)
			{
				if (!sn.configMute)
				{
					FadeVoicePlaying(true);
					this.voicePlaying = true;
				}
			}
			// Defaults to true, so Update closes a played sound once it is neither playing nor
			// paused, and its ID then stops working.
			sn.autoClose = autoclose;
			sn.playElapsedTime = 0f;

			return true;
		}

		/// <summary>
		/// サウンドを停止する.
		/// </summary>
		public void Stop(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return;
			}

			var sn = channelMap[id];
			if (sn.audioPlayer != null)
			{
				sn.audioPlayer.Stop();
			}
		}

		/// <summary>
		/// サウンドをポーズする.
		/// </summary>
		public void Pause(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return;
			}

			var sn = channelMap[id];
			if (sn.audioPlayer != null)
			{
				sn.audioPlayer.Pause();
			}
		}

		/// <summary>
		/// サウンドをリプレイする.
		/// </summary>
		public void Replay(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return;
			}

			var sn = channelMap[id];
			if (sn.audioPlayer != null)
			{
				sn.audioPlayer.Replay();
			}
		}

		/// <summary>
		/// サウンドの再生状態を検査する.
		/// </summary>
		public bool IsPlay(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return false;
			}
			var sn = channelMap[id];
			return IsPlay(sn);
		}

		/// <summary>
		/// サウンドのポーズ状態を検査する.
		/// </summary>
		public bool IsPause(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return false;
			}
			var sn = channelMap[id];
			return IsPause(sn);
		}

		/// <summary>
		/// ボリューム（と、サウンドシステムの状態）を適用する.
	/// </summary>
		public bool ApplyStatus(int id, SoundStatus soundStatus)
		{
			// Only the status volume is applied; the result is true when the ID was found.
			var updateMask = false;
			updateMask |= SetVolume(id, soundStatus.Volume);
			return updateMask;
		}

		/// <summary>
		/// ボリュームを設定する.
	/// </summary>
		public bool SetVolume(int id, float vol)
		{
			var updateMask = false;
			// An unknown ID leaves everything unchanged and returns false.
			if (channelMap.ContainsKey(id))
			{
				var sn = channelMap[id];
				sn.volume = vol;
				ApplyVolume(sn);
				updateMask = true;
			}
			return updateMask;
		}

		/// <summary>
		/// サウンドの音量を取得.
	/// </summary>
		public float GetVolume(int id)
		{
			// Returns the user volume rather than the config-scaled realVolume, and 0 for an
			// unknown ID.
			var vol = 0f;
			if (channelMap.ContainsKey(id))
			{
				var sn = channelMap[id];
				vol = sn.volume;
			}
			return vol;
		}

		//==========================================
		// 経過時間関連メソッド
		//==========================================

		/// <summary>
		/// 経過時間の取得.
	/// </summary>
		public float GetElapsedTime(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return 0f;
			}

			var sn = channelMap[id];

			// Counts only frames in which the player was playing, so paused time is excluded; Play
			// resets it to 0.
			return sn.playElapsedTime;
		}

		/// <summary>
		/// LPBファイルデータを取得.
	/// </summary>
		public byte[] GetLPBTable(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return null;
			}
			return channelMap[id].lpbTable;
		}

		//==========================================
		// テーブル関連メソッド
		//==========================================

		/// <summary>
		/// DBTファイルデータを取得.
	/// </summary>
		public byte[] GetDBTTable(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return null;
			}
			return channelMap[id].dbtTable;
		}

		/// <summary>
		/// PLVファイルデータを取得.
	/// </summary>
		public byte[] GetPLVTable(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return null;
			}
			return channelMap[id].plvTable;
		}

		/// <summary>
		/// CSVファイルデータを取得.
	/// </summary>
		public string GetCSVTable(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return null;
			}
			return channelMap[id].csvTable;
		}

		//==========================================
		// ポジションパラメータ
		//==========================================

		/// <summary>
		/// 再生済みの位置を取得.
		/// </summary>
		public float GetPlayedTime(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return 0f;
			}
			return channelMap[id].audioPlayer.PlayedTime;
		}

		/// <summary>
		/// 再生位置の設定.
		/// </summary>
		public void SetPlayTime(int id, float time)
		{
			if (!channelMap.ContainsKey(id))
			{
				return;
			}
			channelMap[id].audioPlayer.PlayedTime = time;
		}

		//==========================================
		// オーディオミキサー関連メソッド
		//==========================================

		/// <summary>
		/// ミキサのボリューム設定.
		/// </summary>
		private void ApplyVolume(SoundNode sn)
		{
			// Example: a user volume of 0.8 times a config volume of 0.5 gives 0.4, about -7.96 dB
			// at the mixer. A muted node stores 0, which becomes -80 dB.
			var vol = sn.volume * sn.configVolume;

			sn.realVolume = sn.configMute ? 0f : vol;

			// Nodes that share a mixerID share one mixer parameter, so the last write wins.
			if (sn.mixerID != null)
			{
				// オーディオミキサ側には、デシベルで設定する.
				this.SetVolume(sn.mixerID, sn.realVolume);
			}
		}
		private void SetVolume(string mixerID, float volume)
		{
			var vol = VolumeToDecibel(volume);

			audioMixer.SetFloat(mixerID, vol);
		}
		private float VolumeToDecibel(float volume)
		{
			// Converts linear volume to decibels by 20*log10: 1 gives 0 dB and 0.5 about -6.02 dB.
			// Zero and negative values map to -80 dB, where log10 would be undefined.
			float db;
			if (volume > 0)
			{
				db = 20 * Mathf.Log10(volume);
			}
			else
			{
				db = -80;
			}
			return db;
		}
		private float GetCurrentVolume(SoundNode sn)
		{
			// A NaN volume is read as 0 so that a fade does not start from NaN.
			if (float.IsNaN(sn.realVolume))
			{
				return 0;
			}
			return sn.realVolume;
		}

		//==========================================
		// コンフィグ対応メソッド
		//==========================================

		/// <summary>
		/// サウンドシステムのコンフィグを適用する.
		/// </summary>
		private void ApplyConfig(int id)
		{
			if (!channelMap.ContainsKey(id))
			{
				return;
			}
			var sn = channelMap[id];
			ApplyConfig(sn);
		}

		/// <summary>
		/// すべての音声オブジェクトをリフレッシュ.
	/// </summary>
		private void ApplyConfig()
		{
			foreach (var key in channelMap.Keys)
			{
				var sn = channelMap[key];
				ApplyConfig(sn);
			}
		}

		/// <summary>
		/// コンフィグの情報を反映させる.
		/// </summary>
		private void ApplyConfig(SoundNode soundNode)
		{
			// Nodes without a player keep their old config values.
			if (soundNode.audioPlayer == null)
			{
				return;
			}

			// コンフィグ情報の割り当て.
			var config = ConfigData.Instance.Sound;
			var label = GetSoundLabel(soundNode);
			// All four values are looked up by label and the original sound name, including any
			// leading %.
			soundNode.configVolume = config.GetVolume(label, soundNode.soundName);
			soundNode.configMute = config.GetFinalMute(label, soundNode.soundName);
			soundNode.configEnablePlay = config.GetFinalEnablePlay(label, soundNode.soundName);
			soundNode.configVoicePlayingRatio = config.GetVoicePlayingRatio(label, soundNode.soundName);

			// コンフィグ対応の再設定.
			ApplyVolume(soundNode);
		}

		/// <summary>
		/// サウンドのラベルを取得.
		/// </summary>
		private string GetSoundLabel(SoundNode soundNode)
		{
			// The label passed to Open wins; otherwise the player's own label is used, or an empty
			// string when there is no player.
			if (!string.IsNullOrEmpty(soundNode.soundLabel))
			{
				return soundNode.soundLabel;
			}
			if (soundNode.audioPlayer == null)
			{
				return "";
			}
			return soundNode.audioPlayer.SoundLabel;
		}

		/// <summary>
		/// サウンドが再生可能かどうか
		/// </summary>
		private bool IsEnablePlay(int id)
		{
			// An unknown ID counts as playable; only the config lookup for a known node can return
			// false.
			var ret = true;
			if (channelMap.ContainsKey(id))
			{
				var sn = channelMap[id];
				var label = GetSoundLabel(sn);
				if (!ConfigData.Instance.Sound.GetFinalEnablePlay(label, sn.soundName))
				{
					ret = false;
				}
			}
			return ret;
		}

		//==========================================
		// サウンド属性関連メソッド
		//==========================================

		/// <summary>
		/// ボイスかどうかを取得
		/// </summary>
		private bool IsVoice(int id)
		{
			var ret = false;
			if (channelMap.ContainsKey(id))
			{
				ret = channelMap[id].audioPlayer.Voice;
			}
			return ret;
		}
		public void SetVoice(int id, bool voice)
		{
			if (channelMap.ContainsKey(id))
			{
				// Changes only the player's flag; the node's isVoice copy taken at Open is not
				// updated.
				channelMap[id].audioPlayer.Voice = voice;
			}
		}

		//==========================================
		// ボイス設定関連メソッド
		//==========================================

		/// <summary>
		/// ボイスの再生中状態を取得する.
		/// </summary>
		private bool IsVoicePlaying()
		{
			// True if any player is both playing and flagged Voice; Update uses this to decide
			// when to undo ducking.
			foreach (var key in channelMap.Keys)
			{
				var sn = channelMap[key];
				if (sn.audioPlayer != null)
				{
					if (sn.audioPlayer.Playing && sn.audioPlayer.Voice)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Sets a 0.25-second fade on every node whose final voice-playing ratio differs from 1.
		/// When play is true the target is the user-times-config volume scaled by ratio, and when
		/// false it is that volume itself. Update then performs the fade, starting from the current
		/// realVolume.
		/// </summary>
		private void FadeVoicePlaying(bool play)
		{
			var config = ConfigData.Instance.Sound;
			foreach (var sn in channelMap.Values)
			{
				var label = GetSoundLabel(sn);
				// The BGM volume is read once per node; a BGM volume of 0 leaves the node
				// unducked.
				var bgmVolume = config.GetVolume("bgm", null);
				var voicePlayingRatio = config.GetFinalVoicePlayingRatio(label, sn.soundName);

				if (voicePlayingRatio != 1f)
				{
					// With a ratio of 0.5 and a BGM volume of 1 the target becomes half the user
					// volume; on stop the target is the configured user volume.
					var ratio = bgmVolume > 0f ? voicePlayingRatio / bgmVolume : 1f;
					if (ratio != 1f)
					{
						sn.fade = true;
						sn.fadeStartVolume = GetCurrentVolume(sn);
						sn.fadeTargeVolume = sn.configMute ? 0f : sn.volume * sn.configVolume;
						if (play)
						{
							sn.fadeTargeVolume *= ratio;
						}
						sn.fadeTime = 0.25f;
						sn.fadePassTime = 0f;
					}
				}
			}
		}

		//==========================================
		// ループ運用メソッド
		//==========================================

		/// <summary>
		/// サウンドのループ状態を再設定.
	/// </summary>
		public void Loop(int id, bool enable)
		{
			if (channelMap.ContainsKey(id))
			{
				var sn = channelMap[id];
				if (sn.audioPlayer != null)
				{
					sn.audioPlayer.Loop = enable;
				}
			}
		}

		/// <summary>
		/// ミキサをコンフィグで設定された値に設定する.
	/// </summary>
		public void ApplyConfigVolume()
		{
			// Writes per-label volumes straight to each label's mixer parameter, skipping labels
			// without a node or a mixer name; a muted label gets 0, which is -80 dB. Update calls
			// this once, on the first frame.
			var config = ConfigData.Instance.Sound;
			if (config == null)
			{
				return;
			}

			var labelList = config.GetLabelArray();
			if (labelList != null)
			{
				foreach (var label in labelList)
				{
					var node = config.SearchNode(label);
					if (node == null)
					{
						continue;
					}
					if (string.IsNullOrEmpty(node.mixer))
					{
						continue;
					}
					var vol = config.GetVolume(label);
					var mute = config.GetMute(label);
					if (mute)
					{
						vol = 0;
					}
					SetVolume(node.mixer, vol);
				}
			}
		}

		//==========================================
		// 総時間の取得
		//==========================================

		/// <summary>
		/// 再生時間を取得する.
	/// </summary>
		public float GetTotalTime(int id)
		{
			// Returns 0 for an unknown ID or a node without a player.
			var time = 0f;
			if (channelMap.ContainsKey(id))
			{
				var sn = channelMap[id];
				if (sn.audioPlayer != null)
				{
					time = sn.audioPlayer.TotalTime;
				}
			}
			return time;
		}

		//==========================================
		// デコード対応
		//==========================================

		/// <summary>
		/// サウンドの完了を待機する（ただし、ステータスから解除されているのであれば、終了する）
	/// </summary>
		public void Join(int id)
		{
			if (channelMap.ContainsKey(id))
			{
				var sn = channelMap[id];
				if (sn.audioPlayer != null)
				{
					// Delegates to the player's Join; unknown IDs and nodes without a player
					// return at once.
					sn.audioPlayer.Join();
				}
			}
		}

		//==========================================
		// テーブルファイルのロード処理
		//==========================================

		private byte[] LoadLPBTable(string soundLabel, string lpbName)
		{
			// The file tag defaults to the upper-cased label and is replaced by any tag the config
			// maps to that label. Example: label "bgm" with name "track01.ogg" reads "track01.lpb"
			// under tag "BGM".
			var tag = soundLabel.ToUpper();

			var sub = ConfigData.Instance.Sound.SearchFileTagFromLabel(soundLabel);
			if (!string.IsNullOrEmpty(sub))
			{
				tag = sub;
			}

			var name = Path.ChangeExtension(lpbName, "lpb");
			return FileManager.Instance.ReadBytes(tag, name.ToLower());
		}

		private byte[] LoadDBTTable(string soundLabel, string dbtName)
		{
			var tag = soundLabel.ToUpper();

			var sub = ConfigData.Instance.Sound.SearchFileTagFromLabel(soundLabel);
			if (!string.IsNullOrEmpty(sub))
			{
				tag = sub;
			}

			var name = Path.ChangeExtension(dbtName, "dbt");
			return FileManager.Instance.ReadBytes(tag, name.ToLower());
		}

		private byte[] LoadPLVTable(string soundLabel, string plvName)
		{
			var tag = soundLabel.ToUpper();

			var sub = ConfigData.Instance.Sound.SearchFileTagFromLabel(soundLabel);
			if (!string.IsNullOrEmpty(sub))
			{
				tag = sub;
			}

			var name = Path.ChangeExtension(plvName, "plv");
			return FileManager.Instance.ReadBytes(tag, name.ToLower());
		}

		private string LoadCSVTable(string soundLabel, string csvName)
		{
			var tag = soundLabel.ToUpper();

			var sub = ConfigData.Instance.Sound.SearchFileTagFromLabel(soundLabel);
			if (!string.IsNullOrEmpty(sub))
			{
				tag = sub;
			}

			// ChangeExtension with "vol.csv" turns "track01.ogg" into "track01.vol.csv"; this
			// table is read as text, while the other three are read as bytes.
			var name = Path.ChangeExtension(csvName, "vol.csv");
			return FileManager.Instance.ReadString(tag, name.ToLower());
		}

		//==========================================
		// ループポイントの初期化
		//==========================================

		public void LoadLoopPointTable()
		{
			// Looks in table/ first and falls back to sound/, keeping an empty list if neither
			// file exists or parsing yields null. Players opened before this call keep the list
			// object they were given.
			string loopPointText = null;

			using (var file = PackageManager.Instance.SearchFile("table/LoopPoint.json", true))
			{
				if (file != null)
				{
					loopPointText = file.ReadString();
				}
			}

			if (loopPointText == null)
			{
				using (var file = PackageManager.Instance.SearchFile("sound/LoopPoint.json", true))
				{
					if (file != null)
					{
						loopPointText = file.ReadString();
					}
				}
			}

			if (loopPointText != null)
			{
				loopPointList = JsonUtility.FromJson<LoopPointList>(loopPointText);
			}

			if (loopPointList == null)
			{
				loopPointList = new LoopPointList();
			}
		}


		//! サウンドファイルのマネージャ.
		private SoundFileManager soundFileManager = new SoundFileManager();
		//! サウンドのリスト.
		private Dictionary<int, SoundNode> channelMap = new Dictionary<int, SoundNode>();
		//! 次のサウンドID.
		private int nextID = 1;
		//! ループポイントのリスト.
		private LoopPointList loopPointList = new LoopPointList();
		//! 初期フレーム
		private bool firstFrame = true;

		//! 親オーディオのインスタンス.
		private GameObject parentAudioSource;

		//! フェードアウト用
		private bool voicePlaying = false;


		private void Awake()
		{
            // The mixer must be loaded here, before Initialize, GetMixer, Open or any volume write
            // uses it.
            audioMixer = Resources.Load<AudioMixer>("SceneMixer");
        }
		
        void Start()
        {
		}
		
        void Update()
		{
			// 初期化処理.
			if (firstFrame)
			{
				ApplyConfigVolume();
				firstFrame = false;
			}

			// すべてのサウンドを進行させて、展開していく。
			List<int> removeKeyList = null;
			foreach (var item in channelMap)
			{
				var player = item.Value;

				// 逐次、サウンドを展開する.
				player.audioPlayer.Decode(Time.deltaTime);

				// 再生中の場合は、再生時間を進めていく。
				if (IsPlay(player))
				{
					player.playElapsedTime += Time.deltaTime;
				}

				// フェード動作に対応する.
				if (player.fade)
				{
					player.fadePassTime += Time.deltaTime;
					// Clamping to fadeTime makes the last step land exactly on the target.
					// Example: a fade from 1.0 to 0.5 over 0.25 s reaches 0.8 after 0.1 s.
					if (player.fadeTime <= player.fadePassTime)
					{
						player.fadePassTime = player.fadeTime;
						player.fade = false;
					}
					float ratio = player.fadePassTime / player.fadeTime;
					float vol = Mathf.Lerp(player.fadeStartVolume, player.fadeTargeVolume, ratio);
					player.realVolume = vol;
					if (player.mixerID != null)
					{
						SetVolume(player.mixerID, vol);
					}
				}

				// 終了したサウンドが存在するか検査し、自動クローズのサウンドであれば、削除リストにリストアップしておく.
				if ((player.autoClose ) &&
					(!IsPlay(player)) &&
					(!IsPause(player))
				)
				{
					player.preClose = true;
					if (removeKeyList == null)
					{
						removeKeyList = new List<int>();
					}
					removeKeyList.Add(item.Key);
				}
			}

			// リストにアップされたサウンドを削除する
			if (removeKeyList != null)
			{
				foreach (int key in removeKeyList)
				{
					Close(key);
				}
				removeKeyList.Clear();
			}

			// ボイスの再生が終わったら音量を戻す.
			if (voicePlaying && !IsVoicePlaying())
			{
				voicePlaying = false;
				FadeVoicePlaying(false);
			}
		}
	}
}
