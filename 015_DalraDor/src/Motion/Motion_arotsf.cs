/*
 * Eases the target's rotation toward a rotation given by the parameters, starting slowly and
 * finishing quickly. Initialize records the current rotation and the difference to the target. On
 * each axis, Lerp scales that difference by a quarter-wave ease-in fraction. Unlike Motion_arotfs,
 * it adds StartRotate to the offset before adding the sum to TargetStatus.Rotate.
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
	[ProtoInclude(373, typeof(Motion_m2arotsf))]
	public class Motion_arotsf : CsMotionOneShot_arot
	{
		public Motion_arotsf()
		{
		}

		public Motion_arotsf(CommonVisualStatusSet status, string[] param)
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
			Vector3 rotate;
			// cos over π to π/2, plus one, runs from 0 to 1 and is flat at the start: rate 0.5
			// gives value 0.75π and a fraction of about 0.29.
			rotate.x = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaRotate.x + StartRotate.x;

			start = Mathf.PI * 0.5f;
			end = Mathf.PI * 1.0f;
			value = Mathf.Lerp(start, end, rate);
			// Negated sin over π/2 to π produces the same ease-in curve as x.
			rotate.y = -(Mathf.Sin(value) - Mathf.Sin(start)) * DeltaRotate.y + StartRotate.y;

			start = Mathf.PI * 1.0f;
			end = Mathf.PI * 0.5f;
			value = Mathf.Lerp(start, end, rate);
			rotate.z = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaRotate.z + StartRotate.z;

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

			// The delta is taken against the rotation at start, which is also kept in StartRotate
			// for Lerp's per-axis addition.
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
			return Serializer.Deserialize<Motion_arotsf>(stream);
		}
	}
}
