/*
 * Eases the target's scale toward a scale given by the parameters, starting slowly and finishing
 * quickly. Initialize records the current scale and the difference to the target. Lerp adds an
 * ease-in fraction of that difference to TargetStatus.Scale. Unlike the rotation counterpart, it
 * does not add StartScale, and subclasses are registered under tags 264 and 363.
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
	[ProtoInclude(264, typeof(Motion_ascalesfp))]
	[ProtoInclude(363, typeof(Motion_m2ascalesf))]
	public class Motion_ascalesf : CsMotionOneShot_ascale
	{
		public Motion_ascalesf()
		{
		}

		public Motion_ascalesf(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{
		}

		protected override void Lerp(float nowTime)
		{
			float value;
			float rate = nowTime / EndTime;

			float start = Mathf.PI * 1.0f;
			float end = Mathf.PI * 0.5f;
			value = Mathf.Lerp(start, end, rate);
			Vector3 scale;
			// cos over π to π/2, plus one, runs from 0 to 1 and stays flat early: rate 0.5 gives
			// value 0.75π and about 29% of DeltaScale.x.
			scale.x = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaScale.x;

			start = Mathf.PI * 0.5f;
			end = Mathf.PI * 1.0f;
			value = Mathf.Lerp(start, end, rate);
			// Negated sin over π/2 to π follows the same ease-in curve as x.
			scale.y = -(Mathf.Sin(value) - Mathf.Sin(start)) * DeltaScale.y;

			start = Mathf.PI * 1.0f;
			end = Mathf.PI * 0.5f;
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

			// The delta is relative to the start scale, so the offset ends at the full difference
			// when rate reaches 1.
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
			return Serializer.Deserialize<Motion_ascalesf>(stream);
		}
	}
}
