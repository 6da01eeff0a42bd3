/*
 * Sets a sound's volume to a fixed level taken from a percentage parameter, and applies it on
 * every step regardless of time.
 */
using UnityEngine;
using ProtoBuf;
using DalraDor.Status;
using DalraDor.File;

namespace DalraDor.Motion
{
    /// <summary>
    /// サウンドのブレンド
    /// </summary>
    public class SoundMotion_blend : CsSoundMotion
    {
        private float Volume;


        public SoundMotion_blend() { }
        public SoundMotion_blend(SoundStatusSet status, string[] param) : base(status, param) { }


        /// <summary>
        /// 補間する
        /// </summary>
        protected override void Lerp(float nowTime)
        {
            TargetSoundStatus.Volume = Volume;
        }

        /// <summary>
        /// パラメータで初期化する
        /// </summary>
        /// <param name="param"></param>
        /// <returns>初期化に失敗した場合 false</returns>
        protected override bool Initialize(string[] param)
        {
            if (param.Length > 0) // 音量指定
                Volume = (float)CalculateParamIntAt(100, param[0]) * 0.01f;
            else
                Volume = 1.0f;

            Volume = Mathf.Clamp(Volume, 0.0f, 1.0f);

            return true;
        }




		#region Serialize
		// ======================================================================
		//	セーブ時の処理
		// ======================================================================
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			// Saved after the base fields, in the same order Deserialize reads it.
			buffer.Write(Volume);
		}

		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			Volume = buffer.Read<float>();
		}

		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add(string.Format("{0} : {1}", strVolume, buffer.Read<float>()));
		}
		#endregion -- Serialize --
	}
}
