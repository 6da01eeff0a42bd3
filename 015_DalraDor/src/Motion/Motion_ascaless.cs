/*
 * Eases the target's scale toward a scale given by the parameters, slow at both ends and fastest
 * in the middle. Initialize records the current scale and the difference to the target. On each
 * axis, Lerp takes half of a full half-cosine swing and adds that share of the difference to
 * TargetStatus.Scale. Subclasses are registered under tags 266 and 365.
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
	[ProtoInclude(266, typeof(Motion_ascalessp))]
	[ProtoInclude(365, typeof(Motion_m2ascaless))]
	public class Motion_ascaless : CsMotionOneShot_ascale
	{
		public Motion_ascaless()
		{
		}

		public Motion_ascaless(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{
		}

		protected override void Lerp(float nowTime)
		{
			float value;
			float rate = nowTime / EndTime;

			float start = Mathf.PI * 1.0f;
			float end = 0.0f;
			value = Mathf.Lerp(start, end, rate);
			Vector3 scale;
			// cos over π to 0, plus one, spans 0 to 2, and halving maps it to 0 to 1: rate 0.5
			// gives exactly half of DeltaScale.x.
			scale.x = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaScale.x * 0.5f;

			start = Mathf.PI * 0.5f;
			end = Mathf.PI * 1.5f;
			value = Mathf.Lerp(start, end, rate);
			// Negated sin over π/2 to 1.5π minus one also spans 0 to 2 before halving, matching x.
			scale.y = -(Mathf.Sin(value) - Mathf.Sin(start)) * DeltaScale.y * 0.5f;

			start = Mathf.PI * 1.0f;
			end = 0.0f;
			value = Mathf.Lerp(start, end, rate);
			scale.z = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaScale.z * 0.5f;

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

			// The delta is relative to the start scale, so the halved swing reaches the full
			// difference at rate 1.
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
			return Serializer.Deserialize<Motion_ascaless>(stream);
		}
	}
}
