/*
 * Eases the target's rotation toward a rotation given by the parameters, slow at both ends and
 * fastest in the middle. Initialize records the current rotation and the difference to the target.
 * On each axis, Lerp uses half of a full half-cosine swing, so the fraction runs from 0 to 1. It
 * then adds StartRotate and adds the sum to TargetStatus.Rotate.
 */
using System.IO;
using UnityEngine;
using ProtoBuf;
using DalraDor.Status;

namespace DalraDor.Motion
{
	/// <summary>
	/// 回転
	/// </summary>
	[ProtoContract]
	[ProtoInclude(375, typeof(Motion_m2arotss))]
	public class Motion_arotss : CsMotionOneShot_arot
	{
		public Motion_arotss()
		{
		}

		public Motion_arotss(CommonVisualStatusSet status, string[] param)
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
			Vector3 rotate;
			// cos over π to 0, plus one, runs from 0 to 2, and halving maps it to 0 to 1: rate
			// 0.25 gives about 0.15, and rate 0.5 gives exactly 0.5.
			rotate.x = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaRotate.x * 0.5f + StartRotate.x;

			start = Mathf.PI * 0.5f;
			end = Mathf.PI * 1.5f;
			value = Mathf.Lerp(start, end, rate);
			// Negated sin over π/2 to 1.5π minus one also spans 0 to 2 before halving, matching
			// the x curve.
			rotate.y = -(Mathf.Sin(value) - Mathf.Sin(start)) * DeltaRotate.y * 0.5f + StartRotate.y;

			start = Mathf.PI * 1.0f;
			end = 0.0f;
			value = Mathf.Lerp(start, end, rate);
			rotate.z = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaRotate.z * 0.5f + StartRotate.z;

			TargetStatus.Rotate += rotate;
		}

		protected override bool Initialize(string[] param)
		{
			// Needs the duration plus at least one rotation parameter.
			if (param.Length < 2) return false;

			if (!CalculateParamTime(param[0], out EndTime)) return false;

			if (EndTime == 0.0f) EndTime = 1.0f / 60.0f;

			StartRotate = TargetStatus.Rotate;

			Vector3 rotate = GetParamPercent3(StartRotate, param, 1, 3);

			// The delta is relative to the start rotation, so the halved swing reaches exactly the
			// full delta at rate 1.
			DeltaRotate = rotate - StartRotate;

			EndRotate = Vector3.zero;

			return true;
		}

		protected override void Serialize(Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return Serializer.Deserialize<Motion_arotss>(stream);
		}
	}
}
