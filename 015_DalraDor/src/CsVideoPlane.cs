/*
 * Plays a video file on a plane and carries its playback state through save and load. The base and
 * video game objects are created on the first UpdateKeyName, not in the constructor, so most calls
 * made earlier find no video object and return defaults or do nothing. Playback calls go to
 * PlaneVideoGameObject, while this class keeps its own copy of file name, play count, volume,
 * speed and pause state. UpdateStatus writes the visual status into the two transforms. On save
 * the current playback time is recorded, and OnAfterLoad reloads, plays, pauses and seeks to match
 * it.
 */
using DalraDor.File;
using System.Collections.Generic;
using UnityEngine;
using DalraDor.Status;

namespace DalraDor
{
    public class CsVideoPlane : CsPlaneBase
    {
        public PlaneVideoGameObject PlaneVideoGameObject { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// Stored exactly as passed, including negative counts; only its absolute value reaches the
        /// video object.
        /// </summary>
        public int PlayCount { get; private set; } = 0;
        /// <summary>
        /// 動画再生
        /// <para>動画停止時再生終了としない</para>
        /// </summary>
        public bool isPlay = false;
        /// <summary>
        /// Keeps the last SetVolume value, which is saved and applied again after load.
        /// </summary>
        public float Volume { get; private set; } = 1.0f;
        /// <summary>
        /// Reset to 1 by ReadVideo and not written to the save buffer.
        /// </summary>
        public float Speed { get; private set; } = 1.0f;
        public bool IsPause { get; private set; } = false;
        /// <summary>
        /// Recorded when Pause succeeds and on each save, where it is written as the 8 bytes of a
        /// double.
        /// </summary>
        public double passTime { get; private set; }

        private const string strFileName = "fileName";
        private const string strPlayCount = "playCount";
        private const string strIsPlay = "isPlay";
        private const string strVolume = "volume";
        private const string strIsPause = "pause";
        private const string strPauseTime = "puaseTime";

        /// <summary>
        /// Makes Initialize run once, so repeated key name updates do not create duplicate objects.
        /// </summary>
        private bool isInitialized = false;

        public override Renderer Renderer => PlaneVideoGameObject?.MeshRenderer;

        public CsVideoPlane()
        {
            LayerType = LayerType.VideoPlane;
            // No game objects exist yet; they are created on the first UpdateKeyName.
            LayerId = new CsLayerId(this);
        }

        public override void UpdateKeyName(string keyName)
        {
            base.UpdateKeyName(keyName);
            // The first call creates the objects. Later calls only rename, because Initialize then
            // returns at once.
            Initialize();
        }

        /// <summary>
        /// このレイヤーに紐づくレイヤーを再帰的に削除処理を行う。    
        /// </summary>
        public override void Dispose()
        {
            // Teardown runs in this order: video component, base component, then the base game
            // object (renamed before Destroy), then the base class. Each reference is set to null
            // so a repeated Dispose skips it.
            FileName = null;

            if (PlaneVideoGameObject != null)
            {
                PlaneVideoGameObject.Dispose();
                PlaneVideoGameObject = null;
            }

            if (PlaneBaseGameObject != null)
            {
                PlaneBaseGameObject.Dispose();
                PlaneBaseGameObject = null;
            }

            if (BaseGameObject != null)
            {
                BaseGameObject.name = BaseGameObject.name + " : Disposed";
                Object.Destroy(BaseGameObject);
                BaseGameObject = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// GameObject作成初期化処理
        /// </summary>
        private void Initialize()
        {
            if (isInitialized == true)
            {
                return;
            }
            isInitialized = true;

            Debug.Log("VideoPlane Initialize : " + KeyName);

            BaseGameObject = new GameObject();
            BaseGameObject.name = "VideoPlane";
            PlaneBaseGameObject = BaseGameObject.AddComponent<PlaneBaseGameObject>();
            PlaneBaseGameObject.Initialize(this);

            GameObject videoPlaneObject = new GameObject();
            PlaneVideoGameObject = videoPlaneObject.AddComponent<PlaneVideoGameObject>();
            PlaneVideoGameObject.Initialize(this);
            // Needed because on the first UpdateKeyName the rename step ran before these objects
            // existed.
            PlaneVideoGameObject.SetName();
        }

        /// <summary>
        /// プレーン削除処理。
        /// </summary>
        public override void ClearPlane()
        {
            base.ClearPlane();
            // Stops the video object directly, so FileName and isPlay are kept; StopVideo on this
            // class would clear both.
            PlaneVideoGameObject?.StopVideo();
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// 親レイヤー変更時に呼ばれる。
        /// </summary>
        protected override void OnChangeParent(CsLayerBase parentLayer)
        {
            base.OnChangeParent(parentLayer);

            // PlaneBaseGameObject is used without a null check, so a parent change needs
            // Initialize to have run first.
            PlaneBaseGameObject.SetHierarchy();
        }

        // -----------------------------------------------------------------
        /// <summary>
        /// 動画を読み込みを行う。
        /// </summary>
        public bool ReadVideo(string fileName = null)
        {
            // With a null argument the previous FileName is kept, so ReadVideo() reloads the
            // current file.
            if (fileName != null)
            {
                FileName = fileName;
            }

            if (FileName == null)
            {
                return false;
            }

            // Reset before loading. Callers that need the pause state or time must copy them
            // first, as OnAfterLoad does.
            Speed = 1.0f;
            IsPause = false;
            passTime = 0;
            // True only when the video object exists and its load succeeds.
            return PlaneVideoGameObject?.ReadVideo(FileName) == true;
        }

        public void SetVideo(string fileName)
        {
            // Only records the name; nothing is loaded until ReadVideo.
            FileName = fileName;
        }

        /// <summary>
        /// 読み込み状態の確認
        /// </summary>
        /// <returns></returns>
        public bool IsPrepared()
        {
            // A missing video object counts as prepared, because null != false is true.
            return PlaneVideoGameObject?.IsPrepared() != false;
        }

        public double GetPlayTime()
        {
            return PlaneVideoGameObject?.GetPlayTime() ?? 0;
        }

        /// <summary>
        /// 動画エラーの確認
        /// </summary>
        public bool IsError()
        {
            // A missing video object counts as no error.
            return PlaneVideoGameObject?.IsError() == true;
        }

        /// <summary>
        /// 動画のサイズを取得する
        /// </summary>
        public Vector2 GetVideoSize()
        {
            if (PlaneVideoGameObject == null)
            {
                return Vector2.zero;
            }
            return PlaneVideoGameObject.GetVideoSize();
        }


        /// <summary>
        /// 動画を再生する
        /// </summary>
        public void PlayVideo(int playCount = 1)
        {
            if (FileName == null)
            {
                return;
            }

            // Example: PlayVideo(-2) stores -2 and passes 2 to the video object.
            PlayCount = playCount;

            PlaneVideoGameObject?.PlayVideo(Mathf.Abs(playCount));
            // Set even when no video object exists.
            isPlay = true;
            IsPause = false;
        }

        /// <summary>
        /// Changes only the stored count; current playback is left alone.
        /// </summary>
        public void SetPlayCount(int playCount)
        {
            PlayCount = playCount;
        }

        public void ReplayVideo()
        {
            if (FileName == null)
            {
                return;
            }

            // Uses the stored count, so the same absolute value as the last PlayVideo is used
            // again.
            PlaneVideoGameObject?.PlayVideo(Mathf.Abs(PlayCount));
            isPlay = true;
            IsPause = false;
        }


        /// <summary>
        /// 動画を停止する
        /// </summary>
        public void StopVideo()
        {
            PlaneVideoGameObject?.StopVideo();
            // FileName is cleared, so PlayVideo and ReplayVideo return early until SetVideo or
            // ReadVideo provides a name.
            FileName = null;
            isPlay = false;
        }

        /// <summary>
        /// ミキサーを指定したIDで動画再生する
        /// </summary>
        public void AttachMixer(string id)
        {
            PlaneVideoGameObject?.SetAttachMixerID(id);
        }

        /// <summary>
        /// ボリュームを設定する
        /// </summary>
        /// <param name="vol"></param>
        public void SetVolume(float vol)
        {
            PlaneVideoGameObject?.SetVolume(vol);
            // Kept even without a video object, so the value is still saved and applied again
            // after load.
            Volume = vol;
        }

        public bool IsPlayAll()
        {
            // A missing video object counts as having played everything.
            return PlaneVideoGameObject?.IsPlayAll() != false;
        }

        /// <summary>
        /// 再生速度を設定する
        /// </summary>
        public void SetSpeed(float speed)
        {
            PlaneVideoGameObject?.SetSpeed(speed);
            Speed = speed;
        }

        /// <summary>
        /// 再生を一時停止する
        /// </summary>
        public void Pause()
        {
            if (PlaneVideoGameObject != null)
            {
                // Pause state and time change only when the video object reports that the pause
                // succeeded.
                if (PlaneVideoGameObject.Pause(-1) == true)
                {
                    IsPause = true;

                    // セーブ用現在時刻
                    passTime = PlaneVideoGameObject.GetCurrentTime();
                }
            }
        }

        /// <summary>
        /// 一時停止を解除し、再生を再開する
        /// </summary>
        public void Resume()
        {
            PlaneVideoGameObject?.Resume();
            // Cleared whether or not a video object exists.
            IsPause = false;
        }

        /// <summary>
        /// 指定した画像の時刻から再生開始を行う
        /// </summary>
        public void Seek(double time)
        {
            PlaneVideoGameObject?.Seek(time);
        }

        /// <summary>
        /// 現在の稼働時間取得
        /// </summary>
        public double GetCurrentTime()
        {
            // Returns 0 without a video object; OnSaveData stores that value as the playback time.
            return PlaneVideoGameObject?.GetCurrentTime() ?? 0;
        }

        public override bool SetMotion(string[] param)
        {
            return MotionPlayer.SetPlaneMotion(VisualStatusSet, param);
        }

        public override void UpdateStatus()
        {
            var planeStatus = Status as PlaneVisualStatus;

            // Any target other than 2D takes the 3D path.
            if (DisplayTarget == DisplayTargetType.LayerSet2D)
            {
                UpdatePosition2d(planeStatus);
            }
            else
            {
                UpdatePosition3d(planeStatus);
            }

            // Visibility is set only once BaseGameObject exists. Temporary hide overrides the
            // display flag from the status.
            if (BaseGameObject != null)
            {
                if (temporaryHide)
                {
                    PlaneVideoGameObject?.SetDisplay(false);
                }
                else
                {
                    // ビジビリティ更新
                    GetUpdateDisplay(out bool display);
                    PlaneVideoGameObject?.SetDisplay(display);
                }
            }

            // The status set is updated after the transforms. Sorting follows, and finally the
            // first-status flag is cleared.
            VisualStatusSet.Update();
            if (DisplayTarget == DisplayTargetType.LayerSet3D)
            {
                SetOrderByPositionZ();
            }
            else
            {
                SetRenderingOrder(Priority);
            }
            IsFirstVisualStatus = false;
        }

        /// <summary>
        /// レイヤセットがDisplayTargetType2Dの場合、座標変換を行います
        /// </summary>
        private void UpdatePosition2d(PlaneVisualStatus status)
        {
            Transform targetParent = PlaneBaseGameObject.transform;
            Transform videoObj = PlaneVideoGameObject.transform;

            // Only the 2D path adds the resolution offset; UpdatePosition3d leaves it out.
            Vector3 correctPos = SystemData.Instance.ResolutionOffset;

            // 背景全体のポジション
            targetParent.localPosition = status.Position.FlipY()
                + status.Shift.FlipY() + correctPos;
            // Uses the status's ready-made quaternion rather than building one from angles.
            targetParent.rotation = status.Quaternion;
            targetParent.localScale = status.Scale;

            //背景ごとのアルファをセット
            if (VisualStatusSet.GetUpdateColor(out Color32 color))
            {
                PlaneVideoGameObject?.SetColor(color);
            }

            // Moves the video object by the negated anchor so the anchor point sits on the
            // parent's origin.
            Vector3 anchorPos = -status.Anchor.FlipY();
            videoObj.localPosition = anchorPos;
        }

        private void UpdatePosition3d(PlaneVisualStatus status)
        {
            Transform targetParent = PlaneBaseGameObject.transform;
            Transform renderObj = PlaneVideoGameObject.transform;

            // 背景全体のポジション
            targetParent.localPosition = status.Position.FlipY()
                + status.Shift.FlipY();
            targetParent.rotation = status.Quaternion;
            targetParent.localScale = status.Scale;

            //背景ごとのアルファをセット
            if (VisualStatusSet.GetUpdateColor(out Color32 color))
            {
                PlaneVideoGameObject?.SetColor(color);
            }

            Vector3 anchorPos = -status.Anchor.FlipY();
            // z is zeroed so depth comes only from the parent transform.
            anchorPos.z = 0;
            renderObj.localPosition = anchorPos;
        }

        /// <summary>
        /// 一時的な非表示を制御するようにする
        /// </summary>
        public override void TemporaryHide(bool hide)
        {
            temporaryHide = hide;
            if (!hide)
            {
                // Shows the video at once; later updates decide visibility through
                // GetUpdateDisplay.
                PlaneVideoGameObject?.SetDisplay(true);
            }
            else
            {
                // 非表示指定時に追加し、通常時にアップデート毎に途中から表示など
                // の問題が発生するので、非表示化の場合のみ静的に設定しておく
                if (BaseGameObject != null)
                {
                    PlaneVideoGameObject?.SetDisplay(false);
                }
            }
        }

        /// <summary>
        /// ブレンドモードを設定
        /// </summary>
        public override void SetBlendMode(BlendMode mode)
        {
            // The base class stores the mode; it reaches the video object only when that exists.
            // OnAfterLoad calls this again with the loaded mode.
            base.SetBlendMode(mode);

            if (PlaneVideoGameObject != null)
            {
                PlaneVideoGameObject.SetBlendMode(mode);
            }
        }

        /// <summary>
        /// オブジェクト名変更
        /// </summary>
        protected override void UpdateObjectName(string name)
        {
            PlaneBaseGameObject?.SetName();
            PlaneVideoGameObject?.SetName();
        }

        /// <summary>
        /// マスク画像を設定
        /// </summary>
        public override void SetMask(string maskName)
        {
            base.SetMask(maskName);

            Texture2D tex = null;
            if (!string.IsNullOrEmpty(maskName))
            {
                tex = FileManager.Instance.ReadTexture2D("PLANEMASK", maskName, true);
            }
            // A null or empty name sends a null texture.
            PlaneVideoGameObject?.SetMaskTextrue(tex);
        }

        /// <summary>
        /// セーブする際に呼ばれるメソッド
        /// </summary>
        public override void OnSaveData(SaveBuffer saveBuffer)
        {
            base.OnSaveData(saveBuffer);

            // Refreshed even when not paused, so the save holds the current position, or 0 without
            // a video object.
            passTime = GetCurrentTime();

            saveBuffer.SetString(strFileName, FileName);
            saveBuffer.SetInt(strPlayCount, PlayCount);
            saveBuffer.SetBool(strIsPlay, isPlay);
            saveBuffer.SetFloat(strVolume, Volume);
            saveBuffer.SetBool(strIsPause, IsPause);
            // BitConverter uses the machine's byte order, so the 8 bytes are read back in that
            // same order.
            byte[] bytes = System.BitConverter.GetBytes(passTime);
            saveBuffer.SetByteArray(strPauseTime, bytes);
        }

        /// <summary>
        /// ロードする際に呼ばれるメソッド
        /// </summary>
        public override bool OnLoadData(SaveBuffer saveBuffer)
        {
            bool isLoad = base.OnLoadData(saveBuffer);

            FileName = saveBuffer.GetString(strFileName);
            PlayCount = saveBuffer.GetInt(strPlayCount);
            isPlay = saveBuffer.GetBool(strIsPlay);
            Volume = saveBuffer.GetFloat(strVolume);
            IsPause = saveBuffer.GetBool(strIsPause);
            byte[] bytes = saveBuffer.GetByteArray(strPauseTime);
            passTime = System.BitConverter.ToDouble(bytes, 0);

            return isLoad;
        }

        /// <summary>
        /// デバッグデータ出力
        /// </summary>
        public override void OnDebugData(SaveBuffer saveBuffer, SaveDebugText text)
        {
            base.OnDebugData(saveBuffer, text);

            text.Add("[VideoPlaneParam]");
            text.Add("fileName : " + saveBuffer.GetString(strFileName));
            text.Add("playCount : " + saveBuffer.GetInt(strPlayCount));
            text.Add("isPlay : " + saveBuffer.GetBool(strIsPlay));
            text.Add("volume : " + saveBuffer.GetFloat(strVolume));
        }

        /// <summary>
        /// JVNセーブデータ保存時に使用するキーリスト
        /// </summary>
        public override List<string> GetSavePackKeys()
        {
            List<string> keys = base.GetSavePackKeys();
            // Lists the file name, play count, play flag and volume keys along with the base keys.
            keys.AddRange(new string[]{
                strFileName,
                strPlayCount,
                strIsPlay,
                strVolume
            });

            return keys;
        }

        /// <summary>
        /// ロード直後に呼ばれるメソッド
        /// </summary>
        public override bool OnAfterLoad()
        {
            // The base step calls the SetBlendMode, SetMask and SetColorMode overrides, which
            // reach the video object when it exists.
            bool result = base.OnAfterLoad();

            // 保存した時点の状態で復元する
            bool isPause = IsPause;
            double time = passTime;

            if (isPlay == true)
            {
                // A video saved with a play count of 1 is stopped on load instead of resumed,
                // which also clears FileName.
                if (PlayCount == 1)
                {
                    StopVideo();
                    return result;
                }

                // Restore runs in this order: load, volume, play, optional pause, then seek.
                // Seeking last puts the saved time on playback that has already started.
                ReadVideo(FileName);

                SetVolume(Volume);

                PlayVideo(PlayCount);

                if (isPause == true)
                {
                    Pause();
                }

                // 秒単位で戻す
                Seek(time);
            }
            else
            {
                // If the video was not playing when saved, it is stopped, which clears FileName.
                StopVideo();
            }

            return result;
        }
    } // class CsVideoPlane 
} // namespace DalraDor
