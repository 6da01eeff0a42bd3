/*
 * Fades a sound between two volume levels over a given time. Initialize needs a duration plus
 * start and end levels given as percentages, both clamped to 0..1. Lerp then interpolates linearly
 * between the two levels.
 */
using ProtoBuf;
using DalraDor.Status;
using UnityEngine;
using DalraDor.File;

namespace DalraDor.Motion
{
    /// <summary>
    /// サウンドのフェード
    /// </summary>
    public class SoundMotion_fade : CsSoundMotion
    {
        private float StartVolume;
        private float EndVolume;


        public SoundMotion_fade() { }
        public SoundMotion_fade(SoundStatusSet status, string[] param) : base(status, param) { }


        /// <summary>
        /// 補間する
        /// </summary>
        protected override void Lerp(float nowTime)
        {
            // A zero duration would divide by zero, so the end level is used directly.
            if (EndTime == 0.0f)
            {
                TargetSoundStatus.Volume = EndVolume;
                return;
            }
            // Example: start and end parameters of 100 and 0 give 1.0 and 0.0, so halfway through
            // EndTime the volume is 0.5.
            TargetSoundStatus.Volume = Mathf.Lerp(StartVolume, EndVolume, nowTime / EndTime);
        }

        /// <summary>
        /// パラメータで初期化する
        /// </summary>
        /// <param name="param"></param>
        /// <returns>初期化に失敗した場合 false</returns>
        protected override bool Initialize(string[] param)
        {
            // With fewer than three parameters, or an unreadable duration, initialization fails
            // and the base constructor terminates the motion at once.
            if (param.Length < 3) return false;

            // フェード時間取得
            if (!CalculateParamTime(param[0], out EndTime)) return false;

            // 初期値
            StartVolume = TargetSoundStatus.Volume;
            EndVolume = TargetSoundStatus.Volume;

            // 開始地点取得
            StartVolume = (float)CalculateParamIntAt(0, param[1]) * 0.01f;

            // 終点取得
            EndVolume = (float)CalculateParamIntAt(0, param[2]) * 0.01f;

            // Out-of-range levels are clamped: a parameter of 120 gives 1.2, which becomes 1.0.
            StartVolume = Mathf.Clamp(StartVolume, 0.0f, 1.0f);
            EndVolume = Mathf.Clamp(EndVolume, 0.0f, 1.0f);

            // With zero duration the end level is applied immediately at creation.
            if (EndTime == 0.0f)
                TargetSoundStatus.Volume = EndVolume;

            return true;
        }




		#region Serialize
		// ======================================================================
		//	セーブ時の処理
		// ======================================================================
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			// Saved after the base fields, in the order both readers expect.
			buffer.Write(StartVolume);
			buffer.Write(EndVolume);
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartVolume = buffer.Read<float>();
			EndVolume = buffer.Read<float>();
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strStartVolume, buffer.Read<float>()));
			text.Add(string.Format("{0} : {1}", strEndVolume, buffer.Read<float>()));
		}
		#endregion -- Serialize --
	}
}
