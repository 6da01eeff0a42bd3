/*
 * Eases the target's scale toward a scale given by the parameters, changing quickly at first and
 * slowing near the end. Initialize records the current scale and the difference to the target.
 * Lerp adds a quarter-sine fraction of that difference to TargetStatus.Scale. protobuf-net
 * registers subclasses under tags 262 and 361 so they load as their own types.
 */
using System.IO;
using UnityEngine;
using ProtoBuf;
using DalraDor.Status;

namespace DalraDor.Motion
{
	/// <summary>
	/// 拡大率変化
	/// </summary>
	[ProtoContract]
	[ProtoInclude(262, typeof(Motion_ascalefsp))]
	[ProtoInclude(361, typeof(Motion_m2ascalefs))]
	public class Motion_ascalefs : CsMotionOneShot_ascale
	{
		public Motion_ascalefs()
		{
		}

		public Motion_ascalefs(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{
		}

		protected override void Lerp(float nowTime)
		{
			float value;
			float rate = nowTime / EndTime;

			float start = Mathf.PI * 0.5f;
			float end = 0.0f;
			value = Mathf.Lerp(start, end, rate);
			Vector3 scale;
			// cos runs from cos(π/2)=0 up to 1, which gives a steep start: rate 0.5 gives value
			// π/4 and about 71% of DeltaScale.x.
			scale.x = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaScale.x;

			start = Mathf.PI * 1.0f;
			end = Mathf.PI * 1.5f;
			value = Mathf.Lerp(start, end, rate);
			// Negated sin over π to 1.5π reproduces the x curve for y.
			scale.y = -(Mathf.Sin(value) - Mathf.Sin(start)) * DeltaScale.y;

			start = Mathf.PI * 0.5f;
			end = 0.0f;
			value = Mathf.Lerp(start, end, rate);
			scale.z = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaScale.z;

			TargetStatus.Scale += scale;
		}

		protected override bool Initialize(string[] param)
		{
			// Needs the duration plus at least one scale parameter.
			if (param.Length < 2) return false;

			if (!CalculateParamTime(param[0], out EndTime)) return false;

			if (EndTime == 0.0f) EndTime = 1.0f / 60.0f;

			StartScale = TargetStatus.Scale;

			Vector3 scale = GetParamPercent3(StartScale, param, 1, 3);

			// The delta is relative to the scale at start, so Lerp's offset goes from zero up to
			// the full difference.
			DeltaScale = scale - StartScale;

			EndScale = Vector3.zero;

			return true;
		}

		protected override void Serialize(Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return Serializer.Deserialize<Motion_ascalefs>(stream);
		}
	}
}
