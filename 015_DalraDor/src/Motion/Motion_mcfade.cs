/*
 * Fades the target's alpha between two byte values on a repeating cycle. Initialize parses a
 * duration, a start alpha, an end alpha and an optional pause. Lerp maps the time within the cycle
 * onto a wave and writes the resulting alpha into TargetStatus.Color; during the pause it leaves
 * the color untouched. The two SerializeBuffer methods and DebugDeserialize read or write the same
 * three fields in the same order after the base fields.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;


namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcfade : CsMotionLoop
	{
		#region Variable.
		/// <summary>
		/// ProtoMember numbers identify fields in saved protobuf data, so renumbering them breaks
		/// loading of existing data.
		/// </summary>
		[ProtoMember(1)] private byte StartAlpha;
		[ProtoMember(2)] private byte EndAlpha;
		[ProtoMember(3)] private float Delay;
		#endregion


		#region Constructor.
		public Motion_mcfade () {}
		public Motion_mcfade (CommonVisualStatusSet status, string[] param) : base (status, param) {}
		#endregion


		#region Utility method.
		protected override void Lerp (float nowTime)
		{
			float endTime = EndTime;
			// One cycle is the fade time followed by the Delay pause; with Delay 0 the cycle is
			// just EndTime.
			float totalTime = Delay + endTime;
			float cycleTime = CsMotion.Modulo(nowTime, totalTime);
			if (cycleTime < endTime)
			{
				// The wave period is twice EndTime, so the fade part of a cycle covers half a wave
				// period.
				float alpha = CsMotion.TriWave(cycleTime, EndTime*2);
				alpha = Mathf.Abs(alpha);
				// The bytes promote to int, so a fade down gives a negative range: StartAlpha 255,
				// EndAlpha 0 and a wave value of 0.5 give 127.5, which rounds to 128.
				alpha = alpha * (EndAlpha - StartAlpha) + StartAlpha;

				Color32 color = TargetStatus.Color;
				color.a = (byte) Mathf.RoundToInt(alpha);
				TargetStatus.Color = color;
			}
		}

		protected override bool Initialize (string[] param)
		{
			int length = param.Length;
			if (length < 3) return false;

			// param[0] - time
			if (!CalculateParamTime(param[0], out EndTime)) return false;

			// The current alpha is the base that CalculateParamByteAt uses for both ends.
			StartAlpha = EndAlpha = TargetStatus.Color.a;

			// param[1] - alpha0
			StartAlpha = CalculateParamByteAt(StartAlpha, param[1]);

			// param[2] - alpha1
			EndAlpha = CalculateParamByteAt(EndAlpha, param[2]);

			// param[3] - delay time
			if (length >= 4)
			{
				// The result is ignored: if the delay can't be parsed, Delay keeps its prior
				// value, which is 0 on a new object.
				CalculateParamTime(param[3], out Delay);
			}

			return true;
		}
		#endregion


		#region Serialize Unity only.
		protected override void Serialize (Stream stream) => Serializer.Serialize(stream, this);
		protected override CsMotion Deserialize (Stream stream) => Serializer.Deserialize<Motion_mcfade>(stream);

		protected override void Serialize (SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(StartAlpha);
			buffer.Write(EndAlpha);
			buffer.Write(Delay);
		}

		protected override void Deserialize (SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartAlpha= buffer.Read<byte>();
			EndAlpha= buffer.Read<byte>();
			Delay= buffer.Read<float>();
		}

		protected override void DebugDeserialize (SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			text.Add(string.Format("{0} : {1}", strStartAlpha, buffer.Read<byte>()));
			text.Add(string.Format("{0} : {1}", strEndAlpha, buffer.Read<byte>()));
			text.Add(string.Format("{0} : {1}", strDelay, buffer.Read<float>()));
		}
		#endregion
	}
}
