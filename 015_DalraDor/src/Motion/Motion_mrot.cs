/*
 * Turns the target's rotation toward a requested angle over a set time, as a one-shot motion.
 * Initialize stores the requested angle minus the current rotation in DeltaRotate. Lerp scales
 * that difference by nowTime / EndTime and adds it to TargetStatus.Rotate, and also sums what it
 * added into EndRotate. State is saved through protobuf-net, or field by field through a
 * SerializeBuffer whose read order matches its write order.
 */
namespace DalraDor.Motion
{
	using ProtoBuf;
	using global::DalraDor.File;
	using global::DalraDor.Status;
	using System;
	using UnityEngine;

	[ProtoContract]
	[ProtoInclude(304, typeof(Motion_m2rot))]
	public class Motion_mrot : CsMotionOneShot
	{
		[ProtoMember(1)] Vector3 StartRotate;
		[ProtoMember(2)] Vector3 DeltaRotate;
		[ProtoMember(3)] Vector3 EndRotate;

		public Motion_mrot()
		{
		}

		public Motion_mrot(CommonVisualStatusSet status, string[] param) : base(status, param) { }

		protected override void Lerp(float nowTime)
		{
			// モーション実効
			Vector3 adjustVec; //実際に編集する座標値モーション中は差分
			// Interpolating from zero makes the value an offset: DeltaRotate (0,90,0), EndTime 2
			// and nowTime 1 give (0,45,0). Vector3.Lerp clamps t to 0..1, so any time past EndTime
			// yields the whole DeltaRotate.
			Vector3 pos = Vector3.Lerp(Vector3.zero , DeltaRotate, nowTime / EndTime);

			adjustVec = pos;
			TargetStatus.Rotate += adjustVec;
			EndRotate += adjustVec;
		}
		protected override Boolean Initialize(String[] param)
		{
			if(param.Length < 2)
			{
				return false;
			}

			if(!CalculateParamTime(param[0], out EndTime))
			{
				return false;
			}

			if(EndTime == 0)
			{
				EndTime = 0.016666668f;
			}

			StartRotate = TargetStatus.Rotate;
			// This is the requested angle minus the current rotation, so Lerp can work only with
			// the change.
			DeltaRotate = GetParamVector3(StartRotate, param, 1, 3) - StartRotate;
			EndRotate = Vector3.zero;
			return true;
		}
		protected override void Serialize(System.IO.Stream stream)
		{
			Serializer.Serialize(stream, this);

		}
		protected override CsMotion Deserialize(System.IO.Stream stream)
		{
			return Serializer.Deserialize<Motion_mrot>(stream);
		}
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			// The write order (start, end, delta) differs from the field order, and both readers
			// follow the write order.
			buffer.Write(StartRotate.ToArray());
			buffer.Write(EndRotate.ToArray());
			buffer.Write(DeltaRotate.ToArray());
		}
		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartRotate = default(Vector3).FromArray(buffer.Read<float[]>());
			EndRotate = default(Vector3).FromArray(buffer.Read<float[]>());
			DeltaRotate = default(Vector3).FromArray(buffer.Read<float[]>());

		}
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add( String.Format("{0} : {1}",strStartRotate, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strEndRotate, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strDeltaRotate, default(Vector3).FromArray(buffer.Read<float[]>())));
		}

	}
}
