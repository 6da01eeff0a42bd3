/*
 * Eases the target's rotation toward a rotation given by the parameters, moving quickly at first
 * and slowing near the end. Initialize records the current rotation and the difference to the
 * target. Lerp then adds a fraction of that difference to TargetStatus.Rotate, and the fraction
 * follows a quarter sine wave on every axis.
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
	[ProtoInclude(371, typeof(Motion_m2arotfs))]
	public class Motion_arotfs : CsMotionOneShot_arot
	{
		public Motion_arotfs()
		{
		}

		public Motion_arotfs(CommonVisualStatusSet status, string[] param)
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
			Vector3 rotate;
			// cos runs from cos(π/2)=0 up to 1, so the x fraction climbs steeply and then
			// flattens; at rate 0.5, value is π/4 and the fraction is about 0.71.
			rotate.x = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaRotate.x;

			start = Mathf.PI * 1.0f;
			end = Mathf.PI * 1.5f;
			value = Mathf.Lerp(start, end, rate);
			// Negating sin over π to 1.5π gives the same 0-to-1 curve as x, so all three axes move
			// in step.
			rotate.y = -(Mathf.Sin(value) - Mathf.Sin(start)) * DeltaRotate.y;

			start = Mathf.PI * 0.5f;
			end = 0.0f;
			value = Mathf.Lerp(start, end, rate);
			rotate.z = (Mathf.Cos(value) - Mathf.Cos(start)) * DeltaRotate.z;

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

			// The delta is relative to the rotation at start, so Lerp's offset is zero at rate 0
			// and the full delta at rate 1.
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
			return Serializer.Deserialize<Motion_arotfs>(stream);
		}
	}
}
