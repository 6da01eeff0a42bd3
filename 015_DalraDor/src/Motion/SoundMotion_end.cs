/*
 * Fades a sound from its volume at creation down to silence over a duration, and marks the sound
 * to close automatically once it is silent.
 */
using ProtoBuf;
using UnityEngine;
using DalraDor.Status;
using DalraDor.File;

namespace DalraDor.Motion
{
    /// <summary>
    /// サウンドのエンド
    /// </summary>
    public class SoundMotion_end : CsSoundMotion
    {
        private float StartVolume;
        private float EndVolume;


		public SoundMotion_end() { }
        public SoundMotion_end(SoundStatusSet status, string[] param) : base(status, param) { }


        /// <summary>
        /// 補間する
        /// </summary>
        protected override void Lerp(float nowTime)
        {
            // Linear fade over EndTime: with a start of 0.8 and EndTime 0.5, nowTime 0.25 gives
            // 0.4. Mathf.Lerp clamps the fraction to 0..1.
            TargetSoundStatus.Volume = Mathf.Lerp(StartVolume, EndVolume, nowTime / EndTime);

            // Silence is reached when End interpolates at EndTime, because the fraction is then 1.
            if (TargetSoundStatus.Volume <= 0.0f)
                TargetSoundStatus.autoClose = true;
        }

        /// <summary>
        /// パラメータで初期化する
        /// </summary>
        /// <param name="param"></param>
        /// <returns>初期化に失敗した場合 false</returns>
        protected override bool Initialize(string[] param)
        {
            // The duration comes from the first parameter; when it is missing or cannot be parsed,
            // 0.5 is used.
            if (param.Length < 1)
                EndTime = 0.5f;
            else
            {
                if (!CalculateParamTime(param[0], out EndTime))
                    EndTime = 0.5f;
            }

            // The starting level is captured at creation, inside the base constructor.
            StartVolume = TargetSoundStatus.Volume;
            EndVolume = 0.0f;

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
