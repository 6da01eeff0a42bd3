/*
 * Fades alpha from StartAlpha to EndAlpha over the first half of EndTime and back to StartAlpha
 * over the second half, then holds there. It reuses Motion_fade's alpha fields and buffer
 * serialization. It replaces only Lerp, Initialize and the protobuf-net stream methods.
 */
using System.IO;
using UnityEngine;
using ProtoBuf;
using DalraDor.Status;

namespace DalraDor.Motion
{
	/// <summary>
	/// フェードイン／アウトからの反転
	/// </summary>
	[ProtoContract]
	[ProtoInclude(308, typeof(Motion_m2fade2))]
	public class Motion_fade2 : Motion_fade
	{
		public Motion_fade2()
		{
		}

		public Motion_fade2(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{
		}

		protected override void Lerp(float nowTime)
		{
			Color32 color = TargetStatus.Color;

			// The midpoint splits the motion into a rise and a return.
			float halfTime = EndTime * 0.5f;

			float rate;

			if (nowTime < halfTime)
			{
				// In the first half t equals nowTime, so rate climbs from 0 to 1: with EndTime 2
				// and alpha 0 to 200, nowTime 0.5 gives rate 0.5 and alpha 100.
				float t = halfTime - (halfTime - nowTime);

				if (halfTime == 0.0f)
				{
					rate = 1.0f;
				}
				else
				{
					rate = t / halfTime;
				}
			}
			else
			{
				// In the second half rate falls from 1 to 0, and Min holds it at 0 after EndTime:
				// nowTime 1.5 gives alpha 100, and nowTime 3 gives alpha 0.
				float t = halfTime - Mathf.Min(nowTime - halfTime, halfTime);

				if (halfTime == 0.0f)
				{
					rate = 1.0f;
				}
				else
				{
					rate = t / halfTime;
				}
			}

			// Unlike Motion_fade, nothing snaps the value when IsTerminate is set; the result is
			// truncated to a byte.
			color.a = (byte)((EndAlpha - StartAlpha) * rate + StartAlpha);

			TargetStatus.Color = color;
		}

		/// <summary>
		/// Parses parameters exactly as Motion_fade.Initialize does: duration, start alpha, end
		/// alpha.
		/// </summary>
		protected override bool Initialize(string[] param)
		{
			if (param.Length < 3) return false;

			if (!CalculateParamTime(param[0], out EndTime)) return false;

			if (EndTime == 0.0f) EndTime = 1.0f / 60.0f;

			StartAlpha = TargetStatus.Color.a;
			EndAlpha = TargetStatus.Color.a;

			StartAlpha = CalculateParamByteAt(StartAlpha, param[1]);
			EndAlpha = CalculateParamByteAt(EndAlpha, param[2]);

			return true;
		}

		protected override void Serialize(Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return Serializer.Deserialize<Motion_fade2>(stream);
		}
	}
}
