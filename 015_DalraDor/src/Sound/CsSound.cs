/*
 * Holds one sound's persistent state: its audio handle id, file, volume status, pause flags,
 * end-fade request and a motion player that animates its SoundStatusSet. A soundID of -1 means
 * closed, and SetLoaded, PreLoad and SetClosed move the sound between the loaded, preloaded and
 * closed states. Volume changes written to Status reach the old status only through UpdateStatus,
 * which also reports whether they differed. Saving writes the file, volume, fade and pause state
 * plus the motion's start status under fixed keys. After loading, OnAfterLoad must rebind the
 * motion player to the live status set and the restored start status.
 */
using System.Collections.Generic;
using DalraDor.File;
using DalraDor.Status;
using UnityEngine;

namespace DalraDor.Sound
{
    /// <summary>
    /// サウンドデータのコンテナ。
    /// </summary>
    public class CsSound : CsObject, IKeyName
    {
	    public string KeyName { get; private set; }
		private SoundStatusSet _SoundStatusSet;
		/// <summary>
		/// The setter links the status set back to this sound through OwnerObject before storing
		/// it, so every assigned set knows its owner.
		/// </summary>
		public SoundStatusSet SoundStatusSet { get { return _SoundStatusSet; } protected set { value.OwnerObject = this;  _SoundStatusSet = value; } }
		/// <summary>
		/// The constructor always assigns a set, so Status and OldStatus are usable from the start.
		/// </summary>
		public SoundStatus Status { get { return SoundStatusSet.newSoundStatus; } }
        public SoundStatus OldStatus { get { return SoundStatusSet.oldSoundStatus; } }

        protected SoundStatus oldSoundStatus { get { return SoundStatusSet.oldSoundStatus; } }
        protected SoundStatus newSoundStatus { get { return SoundStatusSet.newSoundStatus; } }

        //! サウンドID
        public int soundID { get; protected set; }

        //! ファイル名
        public string soundFile { get; private set; }
        
        //! デフォルトステータス
        public CsSound defaultStatus { get; protected set; }

        //! フェード操作(フラグ)
        public bool endFlag { get; private set; }

        //! フェード操作(フェード時間)
        public float endFadeTime { get; private set; }

        //! ループ情報
        public bool loopSound { get; set; }

        protected bool IsFirstSoundStatus = true;

        public bool preLoad { get; private set; }

        public bool IsPause { get; private set; }
        public bool IsPauseFromSys { get; private set; }

        /// <summary>
        /// Receives the motion start status read by OnLoadData and holds it until OnAfterLoad
        /// passes it to the motion player.
        /// </summary>
        private SoundStatusSet startMotionSoundStatusSet = new SoundStatusSet();


        public CsSound()
        {
            SoundStatusSet = new SoundStatusSet();
        }

        public void UpdateKeyName(string keyName)
        {
	        KeyName = keyName;
        }

        public void Initialize()
        {
            // Initializing is identical to closing: id -1, empty file and a reset status.
            SetClosed();
        }

        public override bool SetMotion(string[] param)
        {
            return MotionPlayer.SetSoundMotion(SoundStatusSet, param);
        }

        /// <summary>
        /// Receives the handle once loading finishes; it clears preLoad and both pause flags, so a
        /// sound paused while preloading starts unpaused.
        /// </summary>
        public void SetLoaded(int id, string filename)
        {
            // 初回読み込み時の処理
            soundID = id;
            soundFile = filename;
            preLoad = false;
            IsPause = false;
            IsPauseFromSys = false;
        }

        /// <summary>
        /// Records the file without an id, so soundID keeps its earlier value and IsPlay is still
        /// decided by it.
        /// </summary>
        public void PreLoad(string filename)
        {
            soundFile = filename;
            preLoad = true;
            IsPause = false;
            IsPauseFromSys = false;
        }
		
		public void SetClosed()
        {
            soundID = -1;
            soundFile = "";
            loopSound = false;

            // The motion player is stopped and emptied before Status is reset.
            MotionPlayer.Terminate();
            MotionPlayer.Clear();

            Status.Initialize();

            preLoad = false;
            IsPause = false;
            IsPauseFromSys = false;
        }
        
        public void CopyStatus(CsSound srcStatus)
        {
            // Only the current status is copied, not the old one, so the next UpdateStatus sees
            // any volume difference; srcStatus must be non-null.
            Status.Copy(srcStatus.Status);
        }

        public void SetVolume(float volume)
        {
            Status.Volume = volume;
        }

        public void SetEndFlag(float time)
        {
            endFlag = true;
            endFadeTime = time;
        }

        public void SetStatusDefault()
        {
            CopyStatus(defaultStatus);
        }
 
        /// <summary>
        /// Only volume is compared. Example: new 0.5 against old 1.0 returns true and copies 0.5
        /// into old, so an immediate second call returns false.
        /// </summary>
        public bool UpdateStatus()
        {
            bool affected = false;

            if (newSoundStatus.Volume != oldSoundStatus.Volume)
            {
	            affected = true;
            }

            if (affected)
                oldSoundStatus.Volume = newSoundStatus.Volume;

            return affected;
        }

        public virtual bool IsPlay()
        {
            // Not playing when closed or when either pause flag is set.
            if (soundID == -1)
	            return false;
            if (IsPause)
	            return false;
            if (IsPauseFromSys)
	            return false;

            return true;
        }

        public void Pause()
        {
            // Pause only sticks on a playing or preloaded sound. User and system pauses are
            // separate flags, and each Replay clears only its own.
            if (IsPlay() == true || preLoad == true)
            {
                IsPause = true;
            }
        }

        public void Replay()
        {
            IsPause = false;
        }

        public void PauseFromSys()
        {
            if (IsPlay() == true || preLoad == true)
            {
                IsPauseFromSys = true;
            }
        }

        public void ReplayFromSys()
        {
            IsPauseFromSys = false;
        }

        public bool IsSave()
        {
            // Only looping sounds that are active, preloaded or paused are saved. Example: a
            // paused looping track qualifies, a one-shot effect never does.
            return (IsPlay() || preLoad || IsPause || IsPauseFromSys) && loopSound == true;
        }

        public override void OnSaveData(SaveBuffer saveBuffer)
        {
            base.OnSaveData(saveBuffer);

            saveBuffer.SetString(strFile, soundFile);
            saveBuffer.SetFloat(strVolume, Status.Volume);
            if (endFlag == false)
            {
                // -1 stands for no end fade; OnLoadData reverses this with its negative test.
                saveBuffer.SetFloat(strFade, -1.0f);
            }
            else
            {
                saveBuffer.SetFloat(strFade, endFadeTime);
            }
            saveBuffer.SetBool(strPause, IsPause);

            // The motion start status is serialized into its own buffer and stored as one byte
            // array under a single key.
            SaveBuffer tmpSaveBufferSoundStatusSet = new SaveBuffer();
            tmpSaveBufferSoundStatusSet.OnSaveDataProcess(MotionPlayer.startSoundStatus, false);
            saveBuffer[strMotionStartStatus] = tmpSaveBufferSoundStatusSet.ToByteArray();
        }

        public override bool OnLoadData(SaveBuffer saveBuffer)
        {
            var ret = base.OnLoadData(saveBuffer);

            soundFile = saveBuffer.GetString(strFile);
            Status.Volume = saveBuffer.GetFloat(strVolume);
            float endFadeTimeTmp = saveBuffer.GetFloat(strFade);
            if (endFadeTimeTmp < 0)
            {
                endFlag = false;
                endFadeTime = 0;
            }
            else
            {
                endFlag = true;
                endFadeTime = endFadeTimeTmp;
            }
            IsPause = saveBuffer.GetBool(strPause);
            SaveBuffer tmpSaveBufferSoundStatusSet = SaveBuffer.FromByteArray(saveBuffer[strMotionStartStatus]);
            if (tmpSaveBufferSoundStatusSet == null)
	            return ret;

            tmpSaveBufferSoundStatusSet.OnLoadDataProcess(startMotionSoundStatusSet);
            return ret;
        }

        public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            base.OnDebugData(saveBuffer, text);

            text.Add("[CsSound]");
            text.Add("file : " + saveBuffer.GetString(strFile));
            text.Add(string.Format("{0} : {1}", strVolume, saveBuffer.GetFloat(strVolume)));
            float endFadeTimeTmp = saveBuffer.GetFloat(strFade);
            if (endFadeTimeTmp < 0)
            {
                text.Add("fade : None");
            }
            else
            {
                text.Add(string.Format("{0} : {1}", strFade, endFadeTimeTmp));
            }
        }

        private const string strFile = "file";
        private const string strVolume = "volume";
        private const string strFade = "fade";
        private const string strPause = "pause";
        private const string strMotionStartStatus = "motionStartStatus";
        /// <summary>
        /// The list extends the base keys with the five keys written by OnSaveData.
        /// </summary>
        public override List<string> GetSavePackKeys()
        {
            List<string> ret = base.GetSavePackKeys();
            ret.Add(strFile);
            ret.Add(strVolume);
            ret.Add(strFade);
            ret.Add(strPause);
            ret.Add(strMotionStartStatus);
            return ret;
        }

        public override bool OnAfterLoad()
        {
            bool ret = base.OnAfterLoad();
            // The live set is attached first, then the start status restored by OnLoadData.
            MotionPlayer.SetTargetStatus(null, SoundStatusSet);
            MotionPlayer.LoadStartStatus(null, startMotionSoundStatusSet);
            return ret;
        }

    }

}
