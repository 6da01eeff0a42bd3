/*
 * Scales the target from its current scale toward a requested scale over a set time. Initialize
 * records the current scale and derives EndScale with GetParamPercent3 from the parameters. Lerp
 * adds the interpolated difference from StartScale to TargetStatus.Scale and keeps that difference
 * in DeltaScale. State is saved through protobuf-net on a stream, or through the SerializeBuffer
 * path, which is read in the same order it is written.
 */
namespace DalraDor.Motion
{
	using ProtoBuf;
	using global::DalraDor.File;
	using global::DalraDor.Status;
	using System;
	using UnityEngine;
	
	[ProtoContract]
	[ProtoInclude(303, typeof(Motion_m2scale))]
	public class Motion_mscale : CsMotionOneShot
	{
		[ProtoMember(1)] Vector3 StartScale;
		[ProtoMember(2)] Vector3 DeltaScale;
		[ProtoMember(3)] Vector3 EndScale;

		public Motion_mscale()
		{

		}
		public Motion_mscale(CommonVisualStatusSet status, string[] param) : base(status, param) { }

		protected override void Lerp(float nowTime)
		{
			// モーション実効
			Vector3 scl = Vector3.Lerp(StartScale, EndScale, nowTime / EndTime) - StartScale;

			Vector3 adjustVec = scl;
			DeltaScale = scl;
			TargetStatus.Scale += adjustVec;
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

			StartScale = TargetStatus.Scale;
			EndScale = GetParamPercent3(StartScale, param, 1, 3);
			// DeltaScale starts out holding the whole starting scale rather than zero, and Lerp
			// overwrites it with the offset on its first call.
			DeltaScale = StartScale;

			return true;
		}
		protected override void Serialize(System.IO.Stream stream)
		{
			Serializer.Serialize(stream, this);

		}
		protected override CsMotion Deserialize(System.IO.Stream stream)
		{
			return Serializer.Deserialize<Motion_mscale>(stream);
		}
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			// The write order is StartScale, EndScale, DeltaScale, and Deserialize and
			// DebugDeserialize read in that order.
			buffer.Write(StartScale.ToArray());
			buffer.Write(EndScale.ToArray());
			buffer.Write(DeltaScale.ToArray());
		}
		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartScale = default(Vector3).FromArray(buffer.Read<float[]>());
			EndScale = default(Vector3).FromArray(buffer.Read<float[]>());
			DeltaScale = default(Vector3).FromArray(buffer.Read<float[]>());

		}
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add( String.Format("{0} : {1}",strStartScale, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strEndScale, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strDeltaScale, default(Vector3).FromArray(buffer.Read<float[]>())));
		}

	}
}
