/*
 * Keeps the CsSound objects by string key and handles their save and restore. A key is a sound
 * type's name plus a space and an optional index, so listing one type is a prefix match. When a
 * key is overwritten, the new sound takes over the old one's status before the old one is
 * disposed. Saving stores only sounds whose IsSave holds. Loading first clears every sound through
 * the sound controller, restores each saved sound's fields into its existing object, and then
 * replays it as load, volume and play commands, followed by pause and end commands where needed.
 */
using System;
using System.Collections.Generic;
using DalraDor.File;

namespace DalraDor.Sound
{
    /// <summary>
    /// サウンド情報を一括管理する
    /// </summary>
    class SoundManager : KeyManager<SoundManager, CsSound>, ISaveData
    {
        public override void BeforeOverWrite(string key, CsSound newSound)
        {
            // The lookup may return null for a new key, and then nothing is copied or disposed.
            var oldSound = this[key];
            if (oldSound == newSound)
                return;

            if (oldSound != null)
            {
                newSound.CopyStatus(oldSound);

                oldSound.Dispose();
            }
        }

        public string GetKeyString(SoundType type, int index = -1)
        {
            // A negative index means no key part, giving the type name with a trailing space;
            // index 2 gives the name, a space and "2".
            return GetKeyString(type, index < 0 ? null : index.ToString());
        }

        public string GetKeyString(SoundType type, string key)
        {
            return key == null ? ((type.NameString()) + " ") : ((type.NameString()) + " " + key);
        }

        public IReadOnlyList<string> GetTypeKeys(SoundType type)
        {
            var retVal = new List<String>();

            string searchKey = GetKeyString(type);
            int length = searchKey.Length;
            foreach (var k in Keys)
            {
                // The trailing space in the prefix means a bare type key matches, while a key
                // whose type name only begins with this one does not.
                if (String.Compare(k, 0, searchKey, 0, length) == 0)
                {
                    retVal.Add(k);
                }
            }

            return retVal;
        }

        //
        // セーブデータ制御
        //

        public void OnSaveData(SaveBuffer saveBuffer)
        {
            foreach (var key in Keys)
            {
                CsSound tag = this[key];
                // Non-looping or closed sounds are skipped, so they are absent after a load.
                if (tag.IsSave())
                {
                    SaveBuffer tmpSaveBuffer = new SaveBuffer();
                    tmpSaveBuffer.OnSaveDataProcess(tag, false);
                    saveBuffer[key] = tmpSaveBuffer.ToByteArray();
                }
            }
        }

        public bool OnLoadData(SaveBuffer saveBuffer)
        {
            // Everything is cleared first so sounds from the current session don't keep playing
            // alongside the restored ones.
            SingletonClass<Controller.SoundController>.Instance.CommandClearAll();
            bool ret = true;

            foreach (var keyValue in saveBuffer.DataBuffer)
            {
                string key = keyValue.Key;
                CsSound tag = this[key];
                // Saved keys with no CsSound under them are skipped.
                if (tag == null)
                    continue;

                SaveBuffer tmpSaveBuffer = SaveBuffer.FromByteArray(keyValue.Value);
                if (tmpSaveBuffer == null)
                    continue;

                if (tmpSaveBuffer.OnLoadDataProcess(tag) == false)
                {
                    ret = false;
                    continue;
                }

                string file = tag.soundFile;
                // Loop is forced on, which matches IsSave storing only looping sounds.
                bool loop = true;
                float volume = tag.Status.Volume;
                bool isEndFlag = tag.endFlag;
                float endFlag = tag.endFadeTime;
                var cmd = SingletonClass<Controller.SoundController>.Instance;
                bool isPause = tag.IsPause;
                // Pause and end fade are issued after play so they apply to a sound that is
                // already running.
                cmd.CommandLoad(key, file, loop, true);
                cmd.CommandVol(key, volume);
                cmd.CommandPlay(key);
                if (isPause == true)
                {
                    cmd.CommandPause(key);
                }
                if (isEndFlag == true)
                {
                    cmd.CommandEnd(key, endFlag);
                }
            }

            return ret;
        }

        public void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
	        // ソートする
	        List<String> keys = new List<string>();
	        foreach (var k in saveBuffer.DataBuffer.Keys)
	        {
		        keys.Add(k);
	        }
	        keys.Sort();

	        text.Add("[SoundManager]");

	        foreach (var keyValue in saveBuffer.DataBuffer)
            {
                CsSound tag = this[keyValue.Key];
                if (tag == null)
                    continue;

                SaveBuffer tmpSaveBuffer = SaveBuffer.FromByteArray(keyValue.Value);
                if (tmpSaveBuffer == null)
                    continue;

                text.Add(keyValue.Key);
                tmpSaveBuffer.OnDebugDataProcess(tag, text);
            }
        }

		public List<string> GetSavePackKeys()
		{
			return null;
		}

		public bool OnAfterLoad()
		{
			return true;
		}
	}
}
