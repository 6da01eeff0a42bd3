/*
 * Plays sounds from a fixed-size table of file names, each with an enable flag, in the order held
 * by playIndexList, a permutation of table numbers that Shuffle randomizes and ResetShuffle
 * restores to identity. The SIZE parameter read in SetInitializeParam must be in place before
 * Initialize builds the table, and SetTable fills the entries after that. nowIndex is a position
 * in playIndexList, not a table number. SetPlayIndex, NextPlayIndex and ReversePlayIndex move it
 * over enabled entries and Load the chosen file, and Play starts that file through AudioManager.
 * Update polls AudioManager and stops the object, firing the STOP handler, once the sound has
 * ended.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	internal class FeScriptObjectSndTable : FeScriptObjectSound
	{
		private class SoundData
		{
			public bool enable;

			public string file;
		}

		private int tableSize;

		private SoundData[] soundTable;

		/// <summary>
		/// Maps a play position to a table number; CreateTable starts it as the identity order 0,
		/// 1, 2 and so on.
		/// </summary>
		private int[] playIndexList;

		/// <summary>
		/// Position in playIndexList, not a table number. SetPlayIndex sets it to -1 when its
		/// backward search finds no enabled entry, and ResetShuffle and GetPlayNo test for that.
		/// </summary>
		private int nowIndex;

		private bool isRepeat;

		private bool isShuffle;

		private bool isEnable;

		public FeScriptObjectSndTable(FeScriptObjectManager manager, int id)
			: base(manager, id)
		{
			objectType = FeScriptObject.ObjectType.SNDTABLE;
		}

		public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
		{
			base.SetInitializeParam(head, param);
			for (int i = 0; i < head.Count && i < param.Count; i++)
			{
				if (head[i] == FeScriptObject.InitializeHead.SIZE)
				{
					// The size comes from the x component of a vector parameter, truncated toward
					// zero, so 4.9 gives a table of 4 entries.
					tableSize = (int)param[i].paramVector2.x;
				}
			}
		}

		public override void Initialize()
		{
			CreateTable(tableSize);
		}

		public override void Update(float deltaTime)
		{
			// The sound is flagged as playing here but AudioManager reports it finished, so the
			// object stops itself and tells the script through the STOP handler.
			if (isPlay && !SingletonMonoBehaviour<AudioManager>.Instance.IsPlay(soundID))
			{
				Stop();
				CallHandler("STOP");
			}
			base.Update(deltaTime);
		}

		private void CreateTable(int size)
		{
			soundTable = new SoundData[size];
			playIndexList = new int[size];
			for (int i = 0; i < size; i++)
			{
				soundTable[i] = new SoundData();
				playIndexList[i] = i;
			}
		}

		public void SetTable(int index, string file, bool enable)
		{
			if (index < tableSize)
			{
				soundTable[index].file = file;
				soundTable[index].enable = enable;
			}
		}

		public bool GetTable(int index, out string file)
		{
			if (index < 0 || index >= tableSize)
			{
				file = "";
				return false;
			}
			if (soundTable == null)
			{
				file = "";
				return false;
			}
			file = soundTable[index].file;
			return soundTable[index].enable;
		}

		public override void Play()
		{
			// A soundID of 0 means no file is loaded yet, so the entry at the current position is
			// loaded first; with shuffle on, the order is reshuffled with no forced first entry.
			if (soundID == 0)
			{
				if (isShuffle)
				{
					Shuffle(-1);
				}
				if (nowIndex < 0 || nowIndex >= playIndexList.Length)
				{
					return;
				}
				Load(soundTable[playIndexList[nowIndex]].file);
			}
			// A paused sound resumes where it stopped; any other case reapplies the loop flag and
			// starts playback, and isPlay records whether AudioManager accepted it.
			if (isPlay && isPause)
			{
				SingletonMonoBehaviour<AudioManager>.Instance.Replay(soundID);
			}
			else
			{
				SingletonMonoBehaviour<AudioManager>.Instance.Loop(soundID, isLoop);
				isPlay = SingletonMonoBehaviour<AudioManager>.Instance.Play(soundID);
			}
			isPause = false;
		}

		public void ResetShuffle()
		{
			if (soundTable == null)
			{
				return;
			}
			// Keep the table number found at the current position. Once the order is back to
			// identity, that number is also its position, so position 2 holding table 5 becomes
			// nowIndex 5 and the same entry stays current.
			int num = 0;
			if (nowIndex != -1)
			{
				num = playIndexList[nowIndex];
			}
			for (int i = 0; i < tableSize; i++)
			{
				playIndexList[i] = i;
			}
			if (nowIndex != -1)
			{
				nowIndex = num;
			}
			isShuffle = false;
		}

		public void Shuffle(int start)
		{
			if (playIndexList == null)
			{
				return;
			}
			// Reload only when a shuffled order was already playing, so the new first enabled
			// entry replaces the current file.
			bool flag = false;
			if (isPlay && isShuffle)
			{
				flag = true;
			}
			ResetShuffle();
			// 1000 swaps of two random positions; Random.Range with int arguments excludes its
			// maximum, so both picks fall in 0 to tableSize - 1.
			for (int i = 0; i < 1000; i++)
			{
				int num = UnityEngine.Random.Range(0, tableSize);
				int num2 = UnityEngine.Random.Range(0, tableSize);
				int num3 = playIndexList[num2];
				playIndexList[num2] = playIndexList[num];
				playIndexList[num] = num3;
			}
			// When a table number is given, it is swapped to position 0 so it comes first in the
			// new order.
			if (start >= 0)
			{
				for (int j = 0; j < tableSize; j++)
				{
					if (playIndexList[j] == start)
					{
						int num3 = playIndexList[0];
						playIndexList[0] = playIndexList[j];
						playIndexList[j] = num3;
						break;
					}
				}
			}
			// The current position becomes the first enabled one; if every entry is disabled,
			// nowIndex keeps its previous value.
			for (int k = 0; k < tableSize; k++)
			{
				if (soundTable[playIndexList[k]].enable)
				{
					nowIndex = k;
					break;
				}
			}
			if (flag && nowIndex != -1)
			{
				Load(soundTable[playIndexList[nowIndex]].file);
				isEnable = soundTable[playIndexList[nowIndex]].enable;
			}
			isShuffle = true;
		}

		public void SetRepeat(bool rep)
		{
			isRepeat = rep;
			// Repeat also sets AudioManager looping on the current sound while it plays; this is
			// separate from isLoop, which Play applies.
			if (isPlay)
			{
				SingletonMonoBehaviour<AudioManager>.Instance.Loop(soundID, isRepeat);
			}
		}

		public bool GetRepeat()
		{
			return isRepeat;
		}

		public void SetPlayIndex(int idx)
		{
			if (tableSize <= 0)
			{
				return;
			}
			// Out-of-range positions wrap when repeating and clamp otherwise. With 4 entries, -1
			// becomes 3 with repeat or 0 without, and 4 becomes 0 with repeat or 3 without.
			if (idx < 0)
			{
				if (isRepeat)
				{
					idx = tableSize - 1;
				}
				else
				{
					idx = 0;
				}
			}
			else if (idx >= tableSize)
			{
				if (isRepeat)
				{
					idx = 0;
				}
				else
				{
					idx = tableSize - 1;
				}
			}
			// Skip forward over disabled entries.
			while (idx < tableSize && !soundTable[playIndexList[idx]].enable)
			{
				idx++;
			}
			// If the end was passed with repeat on, the search starts again from 0 but stops at
			// the current position, so at worst the current entry is chosen again.
			if (idx == tableSize && isRepeat)
			{
				idx = 0;
				while (idx < nowIndex && !soundTable[playIndexList[idx]].enable)
				{
					idx++;
				}
			}
			// No enabled entry at or after idx: search backward from the last position. nowIndex
			// can become -1 here, and a playing sound is stopped instead of a new file being
			// loaded.
			if (idx >= tableSize)
			{
				idx = tableSize - 1;
				while (idx >= 0 && !soundTable[playIndexList[idx]].enable)
				{
					idx--;
				}
				nowIndex = idx;
				if (isPlay)
				{
					Stop();
				}
			}
			else
			{
				nowIndex = idx;
				if (soundTable != null)
				{
					Load(soundTable[playIndexList[nowIndex]].file);
					isEnable = soundTable[playIndexList[nowIndex]].enable;
				}
			}
		}

		public void SetPlayNo(int no)
		{
			int i;
			// Find the position that holds table number no. A number that is not in the table
			// falls back to position 0.
			for (i = 0; i < tableSize && playIndexList[i] != no; i++)
			{
			}
			if (i == tableSize)
			{
				SetPlayIndex(0);
			}
			else
			{
				SetPlayIndex(i);
			}
		}

		public int GetPlayNo()
		{
			if (playIndexList == null)
			{
				return 0;
			}
			if (nowIndex < 0)
			{
				return 0;
			}
			return playIndexList[nowIndex];
		}

		public void NextPlayIndex()
		{
			SetPlayIndex(nowIndex + 1);
		}

		public void ReversePlayIndex()
		{
			// Steps backward from the previous position, wrapping from 0 to the last position, for
			// at most one pass over the list, and stops at the first enabled entry. SetPlayIndex
			// then validates the result and loads it.
			int num = playIndexList.Length;
			int idx = nowIndex - 1;
			while (num > 0)
			{
				if (idx < 0)
				{
					idx = playIndexList.Length - 1;
				}
				if (soundTable[playIndexList[idx]].enable)
				{
					break;
				}
				idx--;
				num--;
			}
			SetPlayIndex(idx);
		}

		public int GetPlayIndex()
		{
			return nowIndex;
		}

		public override void Loop(bool enable)
		{
			// The loop flag is sent to AudioManager only when a sound is loaded; otherwise it is
			// just stored for the next Play.
			if (soundID != 0)
			{
				SingletonMonoBehaviour<AudioManager>.Instance.Loop(soundID, enable);
			}
			isLoop = enable;
		}

		public override void Sleep()
		{
			base.Sleep();
		}

		public override void Resume()
		{
			base.Resume();
		}
	}
}
