/*
 * Base for motions that change a sound's status over time. The constructor marks the motion
 * one-shot, binds the target and runs the subclass's Initialize, terminating at once if that
 * fails. Update calls Start once, advances the clock and calls Lerp each step until the end time
 * is passed. It then either snaps to the end through End or clamps and interpolates, depending on
 * TerminateOnEndPoint. Subclasses supply Initialize, Lerp and extra save fields, written after the
 * base fields.
 */
using DalraDor.Status;
using DalraDor.File;

namespace DalraDor.Motion
{
    /// <summary>
    /// サウンド用モーション
    /// </summary>
    /// <remarks>
    /// スクリプトによっては音の再生を始めてからモーションが
    /// 始まる場合があるので対応が実装されています。
    /// </remarks>
    public class CsSoundMotion : CsMotion
    {
        /// <summary>
        /// When true, termination jumps straight to the end state; it is saved and restored with
        /// the motion.
        /// </summary>
        protected bool TerminateOnEndPoint = true;


        public CsSoundMotion() { }
        public CsSoundMotion(SoundStatusSet status, string[] param)
        {
            Type = MotionType.OneShot;
            TargetSoundStatusSet = status;

            // Initialize is virtual and runs inside this base constructor, before any subclass
            // constructor body.
            if (!Initialize(param))
                IsTerminate = true;
        }


        /// <summary>
        /// モーションの状態を更新する
        /// </summary>
        /// <param name="timeSecond">動作を進める秒数</param>
        /// <param name="terminate">強制的にモーションを終了する</param>
        public override bool Update(float timeSecond, bool terminate = false)
        {
            if (!IsStart)
            {
                Start();
                
                IsStart = true;
            }
            // Example with EndTime 0.5: a step of 0.3 gives NowTime 0.3, Lerp runs and Update
            // returns true. The next step gives 0.6, which passes the end, so NowTime becomes 0.5,
            // End interpolates there and Update returns false.
            NowTime += timeSecond;

            // 終了判定
            IsTerminate |= terminate || EndTime < NowTime;
            // Once set, IsTerminate stays set because of |=. A NowTime exactly equal to EndTime
            // does not count as past it, so that step still interpolates normally.
            if (IsTerminate)
            {
                if (TerminateOnEndPoint)
                {
                    NowTime = EndTime;
                    End();  // 自動で終端にいく
                }
                else
                {
                    if (EndTime < NowTime)
                    {
                        // 終点は超えない
                        NowTime = EndTime;
                    }
                    Lerp(NowTime);
                }
            }
            else
                Lerp(NowTime);

            return !IsTerminate;
        }


        /// <summary>
        /// 補間する
        /// </summary>
        protected virtual void Lerp(float nowTime) { }


        /// <summary>
        /// 再生開始時の動作定義
        /// </summary>
        /// <remarks>
        /// 終了判定前に一回だけ呼ばれます
        /// </remarks>
        protected virtual void Start() { }


        /// <summary>
        /// 終了時の動作定義
        /// </summary>
        protected virtual void End()
        {
            // The final interpolation happens only while a target is bound.
            if (TargetSoundStatusSet != null)
                Lerp(EndTime);
            IsTerminate = true;
        }

        /// <summary>
        /// パラメータで初期化する
        /// </summary>
        /// <param name="param"></param>
        /// <returns>初期化に失敗した場合 false</returns>
        protected virtual bool Initialize(string[] param)
        {
            return true;
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public override void Dispose()
        {
            // End runs here and the target is then cleared, so a second Dispose does nothing.
            if (TargetSoundStatusSet != null)
            {
                End();
                TargetSoundStatusSet = null;
            }
        }

        /// <summary>
        /// 適用対象をセットし直す
        /// </summary>
        public void ChangeTargetStatus(SoundStatusSet status)
        {
            TargetSoundStatusSet = status;
        }



        #region Serialize
        // ======================================================================
        //	セーブ時の処理
        // ======================================================================
        protected override void Serialize(SerializeBuffer buffer)
        {
            // Field order must match Deserialize and DebugDeserialize: base fields first, then
            // TerminateOnEndPoint.
            base.Serialize(buffer);
            buffer.Write(TerminateOnEndPoint);
        }

        protected override void Deserialize(SerializeBuffer buffer)
        {
            base.Deserialize(buffer);
            TerminateOnEndPoint = buffer.Read<bool>();
        }

        protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
        {
            base.DebugDeserialize(buffer, text);
            // The value is read only to display it, which keeps the buffer position in step.
            text.Add(string.Format("{0} : {1}", strEndPoint, buffer.Read<bool>()));
        }
        #endregion -- Serialize --
    }
}
