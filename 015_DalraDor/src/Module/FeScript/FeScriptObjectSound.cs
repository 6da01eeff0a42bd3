/*
 * Drives one sound through an AudioManager handle held in soundID, where 0 means no handle is
 * open. The FILE, STYPE, TYPE and GROUP headers fill fileName, soundType, volumeType and
 * groupName; Initialize then calls Load, which opens the file on a mixer chosen by GetMixerName.
 * Play pushes csSound's Status and starts or resumes playback. Update calls Stop once AudioManager
 * no longer reports the sound playing or autoClose is set, and Stop closes the handle, so playing
 * again needs a new Load. Motion calls run on csSound, and changed status is pushed to
 * AudioManager for the same handle.
 */
using System.Collections.Generic;
using DalraDor.Sound;

namespace DalraDor.Module.FeScript
{
        /// <summary>
        /// サウンドオブジェクト
        /// </summary>
        internal class FeScriptObjectSound : FeScriptObject
        {
                /// <summary>
                /// サウンドの種類
                /// </summary>
                protected enum SoundType
                {
                        // BGM
                        BGM = 0,
                        // SE
                        SE = 1,
                        // システムSE
                        SYSSE = 2,
                        // ボイス
                        VOICE = 3,
                }

                /// <summary>
                /// ボリューム設定のタイプ
                /// </summary>
                protected enum VolumeType
                {
                        /// <summary>
                        /// Config picks a mixer per sound type in GetMixerName and Master always
                        /// picks the master mixer; both apply only when groupName is empty.
                        /// </summary>
                        Config = 0,
                        Master = 1,
                }


                /// <summary>
                /// サウンドが再生中か
                /// </summary>
                public bool isPlay { get; protected set; }

                /// <summary>
                /// ファイル名
                /// </summary>
                protected string fileName = null;

                /// <summary>
                /// サウンドID
                /// </summary>
                protected int soundID = 0;

                /// <summary>
                /// サウンドの種類
                /// </summary>
                protected SoundType soundType;

                /// <summary>
                /// 一時停止
                /// </summary>
                protected bool isPause = false;

                /// <summary>
                /// ループ再生
                /// </summary>
                protected bool isLoop = false;

                /// <summary>
                /// 終了ときに停止するかどうか
                /// </summary>
                protected bool endStop = false;

                /// <summary>
                /// 音設定ファイルのタイプ
                /// </summary>
                private VolumeType volumeType = VolumeType.Config;

                /// <summary>
                /// サウンドコントローラー
                /// </summary>
                protected CsSound csSound = new CsSound();

                /// <summary>
                /// Sent straight to AudioManager with the current soundID, so it reaches a sound
                /// only after Load has opened it; set earlier, it goes out with soundID 0.
                /// </summary>
                public bool IsVoice { set => AudioManager.Instance.SetVoice(soundID, value); }

                /// <summary>
                /// ゲーム中で使用されているボイスのグループ名
                /// </summary>
                protected string groupName = "";


                public FeScriptObjectSound(FeScriptObjectManager manager, int id) : base(manager, id)
                {
                        objectType = ObjectType.SOUND;
                }

                public override void SetInitializeParam(List<InitializeHead> head, List<InitializeParam> param)
                {
                        base.SetInitializeParam(head, param);
                        // Walks the header and parameter lists in step up to the shorter one;
                        // headers not listed in this switch are ignored here.
                        for (int i = 0; i < head.Count && i < param.Count; i++)
                        {
                                InitializeHead h = head[i];
                                switch (h)
                                {
                                        case InitializeHead.FILE:
                                                fileName = param[i].paramString;
                                                break;

                                        case InitializeHead.STYPE:
                                                // Cast without a range check; a value outside the
                                                // four members matches no case in GetMixerName and
                                                // ends at its fallback.
                                                soundType = (SoundType)param[i].paramInt;
                                                break;

                                        case InitializeHead.TYPE:
                                                // Read by GetMixerName only when Load runs, so it
                                                // has to be set before Initialize calls Load.
                                                if (param[i].paramInt == 0)
                                                {
                                                        volumeType = VolumeType.Config;
                                                }
                                                else
                                                {
                                                        volumeType = VolumeType.Master;
                                                }
                                                break;

                                        case InitializeHead.GROUP:
                                                // Also read only at Load, both for picking the mixer
                                                // and as the group passed to AudioManager.Open.
                                                groupName = param[i].paramString;
                                                break;
                                }
                        }
                }

                /// <summary>
                /// モーション設定
                /// </summary>
                public override void SetMotionParam(string param)
                {
                        if (csSound != null)
                        {
                                csSound.SetMotion(param);
                        }
                }

                /// <summary>
                /// モーションのクリア
                /// </summary>
                public override void ClearMotion()
                {
                        if (csSound != null)
                        {
                                csSound.ClearMotion();
                        }
                        // Besides csSound's motion, the base class's motion delay is reset as
                        // well.
                        motDelay = 0;
                }

                /// <summary>
                /// 更新
                /// </summary>
                public override bool ExecMotion(float deltaTime)
                {
                        bool updated = false;
                        if (csSound != null)
                        {
                                // Status is refreshed and pushed to AudioManager only when the
                                // motion reports a change, and that flag is returned.
                                updated = csSound.UpdateMotion(deltaTime);
                                if (updated)
                                {
                                        csSound.UpdateStatus();
                                        ApplyMotionStatus();
                                }
                        }
                        return updated;
                }

                /// <summary>
                /// モーション中かどうかを返す
                /// </summary>
                public override bool IsExecMotion()
                {
                        bool exec = false;
                        if (csSound != null)
                        {
                                // Counts as moving until csSound reports its motion terminated.
                                exec = !csSound.IsTerminateMotion;
                        }
                        return exec;
                }

                /// <summary>
                /// 現在設定されているモーションを終了する
                /// </summary>
                public override void TerminateMotion()
                {
                        if (csSound != null)
                        {
                                csSound.TerminateMotion();
                        }
                }

                /// <summary>
                /// ステータスの適用
                /// </summary>
                public override void ApplyStatus()
                {
                        if (csSound != null)
                        {
                                // Pushes the current Status to the open handle, then lets csSound
                                // refresh it.
                                AudioManager.Instance.ApplyStatus(soundID, csSound.Status);
                                csSound.UpdateStatus();
                        }
                }

                /// <summary>
                /// モーションのステータスを適用
                /// </summary>
                public override bool ApplyMotionStatus()
                {
                        AudioManager.Instance.GetVolume(soundID);

                        bool updated = false;
                        if (csSound != null)
                        {
                                // Reports whether AudioManager applied the status.
                                updated = AudioManager.Instance.ApplyStatus(soundID, csSound.Status);
                        }
                        return updated;
                }

                /// <summary>
                /// サウンドの初期化処理
                /// </summary>
                public override void Initialize()
                {
                        // Opens the file named by the FILE header; with no file, Load only stops
                        // and closes any earlier handle.
                        Load(fileName);
                }

                /// <summary>
                /// 破棄時の処理
                /// </summary>
                public override void Dispose()
                {
                        // The handle is closed here only when endStop is set; otherwise soundID is
                        // cleared without calling Close.
                        if (soundID != 0)
                        {
                                if (endStop)
                                {
                                        AudioManager.Instance.Close(soundID);
                                }
                                soundID = 0;
                        }
                        base.Dispose();
                }

                /// <summary>
                /// ハンドラ変数の更新
                /// </summary>
                public override void Update(float deltaTime)
                {
                        base.Update(deltaTime);
                        if (isPlay)
                        {
                                // Playback no longer reported as playing, or a Status with
                                // autoClose, ends in Stop, which closes the handle. Stop clears
                                // autoClose, so the second check does not stop again once the
                                // first has.
                                if (!AudioManager.Instance.IsPlay(soundID))
                                {
                                        Stop();
                                }

                                if (csSound.Status.autoClose)
                                {
                                        Stop();
                                }
                        }
                }

                /// <summary>
                /// 指定されたサウンドファイルをロード
                /// </summary>
                public virtual void Load(string file)
                {
                        // Any earlier handle is stopped and closed first, so the object never
                        // holds more than one handle.
                        if (isPlay)
                        {
                                Stop();
                        }

                        if (soundID != 0)
                        {
                                AudioManager.Instance.Close(soundID);
                                soundID = 0;
                        }

                        if (file != null)
                        {
                                // groupName, soundType and volumeType are read here through
                                // GetMixerName, and isLoop is passed at open, so all must be set
                                // before Load.
                                soundID = SingletonMonoBehaviour<AudioManager>.Instance.Open(groupName, file, GetMixerName(file), isLoop);
                        }
                }

                /// <summary>
                /// 再生開始
                /// </summary>
                public virtual void Play()
                {
                        // Status is applied even without a handle; with soundID 0, as after Stop,
                        // nothing else happens until Load opens the file again.
                        ApplyStatus();
                        if (soundID != 0)
                        {
                                // isPlay takes Play's return value, so a start that fails leaves
                                // it false, and every path clears isPause afterwards.
                                if (isPlay && isPause)
                                {
                                        // 一時停止しているなら再生する
                                        AudioManager.Instance.Replay(soundID);
                                }
                                else
                                {
                                        // 停止して改めて再生する
                                        AudioManager.Instance.Stop(soundID);
                                        AudioManager.Instance.Loop(soundID, isLoop);
                                        isPlay = AudioManager.Instance.Play(soundID, !endStop);
                                }
                                isPause = false;
                        }
                }

                /// <summary>
                /// 停止
                /// </summary>
                public void Stop()
                {
                        // Unlike Pause, this closes the handle and zeroes soundID, and it clears
                        // autoClose so Update does not stop again.
                        if (soundID != 0)
                        {
                                AudioManager.Instance.Stop(soundID);
                                AudioManager.Instance.Close(soundID);
                                soundID = 0;
                        }
                        csSound.Status.autoClose = false;
                        isPlay = false;
                }

                /// <summary>
                /// 一時停止
                /// </summary>
                public void Pause()
                {
                        // Has no effect unless the sound is playing, not yet paused and holds a
                        // handle; Play later resumes it through Replay.
                        if (isPlay && isPause == false)
                        {
                                if (soundID != 0)
                                {
                                        AudioManager.Instance.Pause(soundID);
                                        isPause = true;
                                }
                        }
                }

                /// <summary>
                /// ミキサーを決める
                /// </summary>
                protected string GetMixerName(string file)
                {
                        string mixer = null;

                        // Without a group, Config picks a fixed mixer string by soundType and
                        // Master picks the master string; with a group, the sound config is
                        // searched by group and file. Whatever is still null or empty at the end
                        // is replaced by groupName, so a group whose search finds nothing uses the
                        // group name itself as the mixer.
                        if (string.IsNullOrEmpty(groupName))
                        {
                                if (volumeType == VolumeType.Config)
                                {
                                        switch (soundType)
                                        {
                                                case SoundType.BGM:
                                                        mixer = "bgm 0";
                                                        break;

                                                case SoundType.SE:
                                                        mixer = "se 9";
                                                        break;

                                                case SoundType.SYSSE:
                                                        mixer = "se 9";
                                                        break;

                                                case SoundType.VOICE:
                                                        mixer = "pcm 9";
                                                        break;
                                        }
                                }
                                else
                                {
                                        mixer = "master";
                                }
                        }
                        // 独自のサウンドカテゴリ
                        else
                        {
                                mixer = global::SingletonClass<global::DalraDor.Config.ConfigData>.Instance.Sound.SearchMixerFromFilename(groupName, file);
                        }

                        if (string.IsNullOrEmpty(mixer))
                        {
                                mixer = groupName;
                        }

                        return mixer;
                }

                /// <summary>
                /// ハンドラーを呼び出す
                /// </summary>
                protected void CallHandler(string ctrl)
                {
                        // The handler name is the object name, a dot and ctrl, and it is called on
                        // the script player with this object and objectDim.
                        string func = objectName + "." + ctrl;
                        if (func != null)
                        {
                                objectManager.scriptPlayer.CallHandler(func, this, objectDim, null, false);
                        }
                }

                /// <summary>
                /// ループ再生
                /// </summary>
                public virtual void Loop(bool enable)
                {
                        // isLoop is stored even without a handle, so the next Load and Play use
                        // it.
                        if (soundID != 0)
                        {
                                AudioManager.Instance.Loop(soundID, enable);
                        }
                        isLoop = enable;
                }


                /// <summary>
                /// 終了時に自動停止するかを設定する
                /// </summary>
                public void SetEndStop(bool stop)
                {
                        // endStop also decides whether Dispose closes the handle, and its negation
                        // becomes AudioManager.Play's second argument when playback starts.
                        endStop = stop;
                }

                public override void Sleep()
                {
                        base.Sleep();
                }

                public override void Resume()
                {
                        base.Resume();
                }

                /// <summary>
                /// サウンド設定更新
                /// </summary>
                public override void UpdateSoundConfig()
                {
                        // Re-sends Status so changed sound settings reach the open handle.
                        ApplyStatus();
                }

                /// <summary>
                /// サウンドの総再生時間を取得
                /// </summary>
                public float GetTotalTime()
                {
                        // 0 when no handle is open, including after Stop has closed it.
                        if (soundID == 0)
                        {
                                return 0;
                        }
                        return AudioManager.Instance.GetTotalTime(soundID);
                }

                /// <summary>
                /// サウンドの再生時間を取得
                /// </summary>
                public float GetPlayedTime()
                {
                        // 0 without a handle, as after Stop or before Load.
                        if (soundID == 0)
                        {
                                return 0;
                        }
                        return AudioManager.Instance.GetPlayedTime(soundID);
                }

                /// <summary>
                /// 再生位置を設定
                /// </summary>
                public void SetTime(float time)
                {
                        // Ignored while no handle is open.
                        if (soundID != 0)
                        {
                                AudioManager.Instance.SetPlayTime(soundID, time);
                        }
                }
        }
}
