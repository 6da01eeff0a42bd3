/*
 * Drives one sound channel: an AudioScriptPlayer interprets a script or a single-file oneshot, and
 * a SoundPlayer plays the files it asks for on a GameObject with its own AudioSource. An Open
 * method replaces both players and reattaches the new SoundPlayer to the GameObject and mixer
 * group. Play then starts the script, and Decode has to be called each frame with the elapsed
 * time. Decode passes the SoundPlayer's playing state to the script, runs the script, and applies
 * its requests for a new file, a loop mode and a volume, taking loop points from the
 * LoopPointList. Most properties pass through to the SoundPlayer, returning defaults when none is
 * open.
 */
using UnityEngine;
using UnityEngine.Audio;
using DalraDor.Config;
using System.Linq;

namespace DalraDor.Sound
{
    /// <summary>
    /// AudioScript再生＋Sound再生
    /// </summary>
    internal class AudioPlayer
    {
        // 参照しているもの
        SoundFileManager SoundFileManager;

        // 音の再生に関するクラス
        AudioScriptPlayer AudioScriptPlayer;
        SoundPlayer SoundPlayer;
        AudioMixer AudioMixer;
        string MixerID;
        AudioMixerGroup AudioMixerGroup;
        LoopPointList LoopPointList;
        GameObject SoundGameObject;
        /// <summary>
        /// Updated by SetObjectName; the constructor names the object "audio" directly.
        /// </summary>
        string GameObjectName="audio";

        // 音声再生か
        public bool Voice
        {
            get
            {
                bool voice = false;
                if (AudioScriptPlayer != null)
                {
                    voice = AudioScriptPlayer.IsVoice;
                }
                return voice;
            }

            set
            {
                if (AudioScriptPlayer != null)
                {
                    AudioScriptPlayer.IsVoice = value;
                }
            }
        }

        // 再生中か
        public bool Playing
        {
            get;
            private set;
        }

        // ポーズ中か
        public bool Paused
        {
            get;
            private set;
        }

        // ループ再生するか
        public bool Loop
        {
            get
            {
                bool value = false;
                if (SoundPlayer != null)
                {
                    value = SoundPlayer.Loop;
                }

                return value;
            }
            set
            {
                SoundPlayer.Loop = value;
            }
        }

        // すべて読み込んだか
        public bool LoadedAllData
        {
            get
            {
                // With no SoundPlayer the data counts as fully loaded, so a caller waiting on
                // loading is not held up by an empty player.
                if (null == SoundPlayer) return true;
                return SoundPlayer.LoadedAllData;
            }
        }
        public string SoundLabel
        {
            get
            {
                if (SoundPlayer != null)
                {
                    return SoundPlayer.SoundLabel;
                }
                return "";
            }
        }

        // 再生中の時間
        public float PlayedTime
        {
            get
            {
                if (SoundPlayer == null) return 0;
                return SoundPlayer.PlayedTime;
            }
            set
            {
                if (SoundPlayer != null)
                {
                    SoundPlayer.PlayedTime = value;
                }
            }
        }

        // 曲の総再生時間
        public float TotalTime
        {
            get
            {
                if (null == SoundPlayer) return 0;
                return SoundPlayer.TotalTime;
            }
        }

        // コンストラクタ
        public AudioPlayer(SoundFileManager soundFileManager, LoopPointList loopPoint)
        {
            SoundFileManager = soundFileManager;
            LoopPointList = loopPoint;

            // The GameObject and its AudioSource live until Dispose; every SoundPlayer created by
            // an Open call is attached to this same object.
            SoundGameObject = new GameObject("audio");
            SoundGameObject.AddComponent<AudioSource>();

        }

        // デストラクタ
        ~AudioPlayer()
        {
            // Dispose runs from the finalizer as well as from callers, so it can run twice; each
            // step checks for null first.
            Dispose();
        }

        public void Dispose()
        {
            if (SoundPlayer != null)
            {
                SoundPlayer.Dispose();
                SoundPlayer = null;
            }

            // Destroy is wrapped because Dispose can run on the finalizer thread, where Unity
            // calls throw; the exception is dropped.
            try
            {
                if (SoundGameObject != null)
                {
                    GameObject.Destroy(SoundGameObject);
                    SoundGameObject = null;
                }
            }
            catch
            {
            }

            AudioScriptPlayer = null;
        }

        // 親ゲームオブジェクトを設定（任意）
        public void SetParentGameObject(Transform parent)
        {
            if (SoundGameObject != null)
            {
                SoundGameObject.transform.SetParent(parent);
            }
        }

        // ミキサーを設定
        public void SetAudioMixer(AudioMixer mixer, string mixerId)
        {
            AudioMixer = mixer;
            MixerID = mixerId;
            // Several groups can come back for one id; the length check keeps the first whose name
            // is exactly as long as mixerId, so for "BGM" a group named "BGM" wins over "BGM2". If
            // none qualifies, the previous group stays.
            AudioMixerGroup[] groups = AudioMixer.FindMatchingGroups(mixerId);
            if (groups.Length != 0)
            {
                foreach (AudioMixerGroup group in groups)
                {
                    if (group.name.Length == mixerId.Length)
                    {
                        AudioMixerGroup = group;
                        break;
                    }
                }
            }
            // An already open SoundPlayer switches to the group at once; the Open methods reapply
            // it for new players.
            if (SoundPlayer != null)
            {
                SoundPlayer.SetMixerGroup(AudioMixerGroup);
            }
        }

        // オブジェクト名をセット
        public void SetObjectName(string gameObjectName)
        {
            GameObjectName = gameObjectName;
            if (SoundGameObject != null)
            {
                SoundGameObject.name = gameObjectName;
            }
        }

        // AudioScriptから曲を作成
        public bool OpenFromScript(string soundLabel, string scriptName)
        {
            // The Open methods call SetAudioMixer with the stored mixer and id, so SetAudioMixer
            // must already have run with a non-null mixer.
            AudioScriptPlayer = new AudioScriptPlayer();
            AudioScriptPlayer.SoundLabel = soundLabel;
            AudioScriptPlayer.LoadScript(scriptName);
            if (SoundPlayer != null)
            {
                // The previous SoundPlayer is disposed before the new one takes over the
                // GameObject.
                SoundPlayer.Dispose();
            }
            SoundPlayer = new SoundPlayer(SoundFileManager);

            SoundPlayer.AttachGameObject(SoundGameObject);

            SetAudioMixer(AudioMixer, MixerID);

            // Only the script path resets PlayedTime to zero.
            PlayedTime = 0;
            return true;
        }

        public bool OpenFromSound(string soundLabel, string soundName, bool canLoop)
        {
            AudioScriptPlayer = new AudioScriptPlayer();
            AudioScriptPlayer.SoundLabel = soundLabel;
            AudioScriptPlayer.CreateOneshot(soundName, canLoop);
            if (SoundPlayer != null)
            {
                SoundPlayer.Dispose();
            }
            SoundPlayer = new SoundPlayer(SoundFileManager);

            SoundPlayer.AttachGameObject(SoundGameObject);

            SetAudioMixer(AudioMixer, MixerID);

            return true;

        }

        // 再生
        public bool Play()
        {
            if (null == AudioScriptPlayer) return false;
            if (null == SoundPlayer) return false;

            AudioScriptPlayer.Play();

            Playing = true;
            Paused = false;

            // 再生状況を更新
            Decode(0);

            return true;
        }

        // 止める
        public bool Stop()
        {
            // The flags change even when nothing is open, in which case false is returned.
            Playing = false;
            Paused = false;

            if (null == AudioScriptPlayer) return false;
            if (null == SoundPlayer) return false;

            SoundPlayer.Stop();
            AudioScriptPlayer.Stop();

            return true;
        }

        // ポーズ
        public bool Pause()
        {
            Paused = true;

            if (null == AudioScriptPlayer) return false;
            if (null == SoundPlayer) return false;

            SoundPlayer.Pause();
            AudioScriptPlayer.Pause();

            return true;
        }

        // ポーズから戻す
        public bool Replay()
        {
            Paused = false;

            if (null == AudioScriptPlayer) return false;
            if (null == SoundPlayer) return false;

            SoundPlayer.Play();
            AudioScriptPlayer.Replay();

            return true;
        }

        // 曲の最後まで行った場合
        public void PlayedAll()
        {
            // Only the SoundPlayer is stopped; the script and the Playing flag are left as they
            // are.
            if (SoundPlayer != null)
            {
                SoundPlayer.Stop();
            }
        }

        // [Audioscript時のみ] 再生終了までブロックします
        public void Join()
        {
            if (AudioScriptPlayer != null)
            {
                AudioScriptPlayer.Join();
            }
        }

        // 更新
        public void Decode(float deltaTime)
        {
            // While the global SystemData pause is set, neither the script nor its time advances.
            if (SingletonClass<SystemData>.Instance.IsPause==true) return;

            if (AudioScriptPlayer == null) return;

            if (!Playing) return;

            // The script receives the SoundPlayer's current state before it runs, and the value it
            // leaves decides whether the sound is stopped below.
            AudioScriptPlayer.SoundPlaying = SoundPlayer.Playing;

            // AudioScript更新
            AudioScriptPlayer.Decode(deltaTime);

            // Soundが再生中にAudioScriptで止めた場合は止める
            if (!AudioScriptPlayer.SoundPlaying && (SoundPlayer.Playing))
            {
                SoundPlayer.Stop();
            }

            // ファイル名の変更リクエストがあれば
            if (AudioScriptPlayer.IsChangeFilename)
            {
                SoundPlayer.Stop();
                // If the file has no entry in LoopPointList, all four values stay -1.
                float intro = -1;
                float looping = -1;
                int introsample = -1;
                int loopingsample = -1;
                string filename = AudioScriptPlayer.Filename;
                if (null != LoopPointList)
                {
                    LoopPointList.LoopPoint point = LoopPointList.Search(filename);
                    if (null != point)
                    {
                        intro = point.timeIntroBoundary;
                        looping = point.timeLoopingBoundary;
                        introsample = point.sampleIntroBoundary;
                        loopingsample = point.sampleLoopingBoundary;
                    }
                }
                if (AudioScriptPlayer.IsChangeLoop)
                {
                    // Loop is set before Open, so it is already in place when the new file is
                    // opened.
                    SoundPlayer.Loop = AudioScriptPlayer.IsLoop;
                }
                if (SoundPlayer.Open(AudioScriptPlayer.SoundLabel, filename, intro, looping, introsample, loopingsample))
                {
                    SoundPlayer.Play();
                }
            }

            // ボリュームの変更リクエストがあれば
            if (AudioScriptPlayer.IsChangeVolume)
            {
                SetVolume(AudioScriptPlayer.Volume);
            }

            // Playing follows the script player rather than the SoundPlayer.
            if (AudioScriptPlayer.Playing == false)
            {
                Playing = false;
            }
            else
            {
                Playing = true;
            }
        }

        void SetVolume(float volume)
        {
            if (SoundPlayer != null)
            {
                SoundPlayer.Volume = volume;
            }
        }
    }
}
