/*
 * Wraps the clip loaders for one sound file. Load fills slot 0 with a streaming loader, and
 * Duplicate appends further loaders copied from it so the same file can feed several sources.
 * Reference counting is manual: an instance starts at one, AddRef and Release adjust the count,
 * and the owner disposes the file when Release reaches zero. The properties read slot 0 and fall
 * back to null, zero or false, or true for LoadedAllData, when no loader exists.
 */
using DalraDor.Config;
using DalraDor.File;
using System;
using System.IO;
using UnityEngine;

namespace DalraDor.Sound
{
	public class SoundFile
	{
		AudioClipLoader[] AudioClipLoader = new AudioClipLoader[1];
		int refCount = 1;

		public AudioClip AudioClip
		{
			get
			{
				if (AudioClipLoader == null)
				{
					return null;
				}
				if (AudioClipLoader[0] == null)
				{
					return null;
				}
				return AudioClipLoader[0].AudioClip;
			}
		}

		public string SoundLabel { get; private set; }

		public bool LoadedAllData
		{
			get
			{
				if (AudioClipLoader == null)
				{
					return true;
				}
				if (AudioClipLoader[0] == null)
				{
					return true;
				}
				return AudioClipLoader[0].LoadedAllData;
			}
		}

		/// <summary>
		/// Keeps the loop flag so a loader created later by Load starts with it; the getter reports
		/// the loader's own flag instead.
		/// </summary>
		bool _IsLoop = false;
		public bool IsLoop
		{
			set
			{
				if (AudioClipLoader != null && AudioClipLoader[0] != null)
				{
					AudioClipLoader[0].Loop = value;
				}
				_IsLoop = value;
			}
			get
			{
				if (AudioClipLoader == null)
				{
					return false;
				}
				if (AudioClipLoader[0] == null)
				{
					return false;
				}
				return AudioClipLoader[0].Loop;
			}
		}

		public float TotalTime
		{
			get
			{
				if (AudioClipLoader == null)
				{
					return 0;
				}
				if (AudioClipLoader[0] == null)
				{
					return 0;
				}
				return AudioClipLoader[0].TotalTime;
			}
		}

		public void AddRef()
		{
			refCount++;
		}
		public int Release()
		{
			refCount--;
			return refCount;
		}

		~SoundFile()
		{
			Dispose();
		}

		public void Dispose()
		{
			for (int i = 0; i < AudioClipLoader.Length; i++)
			{
				if (AudioClipLoader[i] != null)
				{
					AudioClipLoader[i].Dispose();
					AudioClipLoader[i] = null;
				}
			}

			return;
		}

		public bool Load(string soundLabel, string soundFile, float introTime = -1, float loopingTime = -1, int introSample = -1, int loopingSample = -1)
		{
			if (AudioClipLoader[0] != null)
			{
				// The previous slot-0 loader is disposed before the file is reopened.
				AudioClipLoader[0].Dispose();
			}

			var soundCfg = ConfigData.Instance.Sound;

			// サウンドファイルの名前は必ず指定する
			SoundLabel = soundLabel;
			// The stream is looked up under the tag derived from the label, not under the label
			// itself.
			Stream stream = FileManager.Instance.GetStream(SoundLabelToFileTag(soundLabel), soundFile);
			if (stream == null)
			{
				return false;
			}

			// ロード（ロード中もプレイできる）
			AudioClipLoader[0] = new AudioClipLoaderOggLoop(stream, soundFile, introTime, loopingTime, introSample, loopingSample, _IsLoop);

            return (AudioClipLoader[0] != null);
		}

		/// <summary>
		///AudioClipLoaderとAudioClipを作りなおす
		/// </summary>
		public void Duplicate()
		{
			//配列の長さを１つ伸ばして更新する
			AudioClipLoader[] newAudioClipLoaderArray = new AudioClipLoader[AudioClipLoader.Length + 1];
			for (int i = 0; i < AudioClipLoader.Length; i++)
			{
				newAudioClipLoaderArray[i] = AudioClipLoader[i];
			}

			int idx = newAudioClipLoaderArray.Length - 1;
			// Copies come from slot 0, so Load must have succeeded first. Example: two calls grow
			// the array to three, with copies at indices 1 and 2.
			newAudioClipLoaderArray[idx] = newAudioClipLoaderArray[0].Duplicate();

			AudioClipLoader = newAudioClipLoaderArray;
		}

		/// <summary>
		/// AudioClipを取得する
		/// </summary>
		public AudioClip GetAudioClip(int index)
		{
			if (index >= AudioClipLoader.Length)
			{
				return null;
			}
			if (AudioClipLoader[index] == null)
			{
				return null;
			}
			return AudioClipLoader[index].AudioClip;
		}

		//label名からラベルに対応するタグを返す
		public string SoundLabelToFileTag(string soundLabel)
		{
			// The default tag is the uppercased label, for example "bgm" gives "BGM", unless the
			// sound config maps the label to another tag.
			var tag = soundLabel.ToUpper();
			var findTag = ConfigData.Instance.Sound.SearchFileTagFromLabel(soundLabel);
			if (!string.IsNullOrEmpty(findTag))
			{
				tag = findTag;
			}

			return tag;
		}
	}
}
