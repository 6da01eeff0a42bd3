/*
 * Swings the target's rotation back and forth like a pendulum for a set time. Initialize reads a
 * duration, a repeat count (with 1.0 passed as the default) and an amplitude vector. Lerp turns
 * the time into a phase with TriWave, takes the sine of that phase and adds Rotate scaled by it to
 * TargetStatus.Rotate, summing the additions into EndRotate. State is saved through protobuf-net
 * or through a SerializeBuffer read in write order.
 */
namespace DalraDor.Motion
{
	using ProtoBuf;
	using global::DalraDor.File;
	using global::DalraDor.Status;
	using System;
	using UnityEngine;
	
	[ProtoContract]
	[ProtoInclude(305, typeof(Motion_m2pend))]
	public class Motion_pend : CsMotionOneShot
	{
		/// <summary>
		/// The protobuf field numbers identify these fields in saved streams, so changing them
		/// breaks data that was saved earlier.
		/// </summary>
		[ProtoMember(3)] Vector3 StartRotate;
		[ProtoMember(4)] Vector3 EndRotate;
		[ProtoMember(2)] Vector3 Rotate;
		[ProtoMember(1)] Single Repeat;

		public Motion_pend()
		{

		}
		public Motion_pend(CommonVisualStatusSet status, string[] param) : base(status, param) { }

		protected override void Lerp(float nowTime)
		{
			// One swing lasts EndTime * 2 / Repeat: EndTime 1 and Repeat 2 give a period of 1.
			float freqTime = EndTime * 2.0f/ Repeat;
			// The time is shifted by a quarter of EndTime, and TriWave's result is multiplied by
			// PI/2 before the sine is taken, so one sine value scales all three axes alike.
			float freq = TriWave(nowTime + EndTime/4.0f , freqTime) * (Mathf.PI / 2.0f);
			Vector3 deltaRot = Rotate;
			float sinVal = Mathf.Sin(freq);
			deltaRot.x *= sinVal;
			deltaRot.y *= sinVal;
			deltaRot.z *= sinVal;

			Vector3 adjustVec = deltaRot;
			TargetStatus.Rotate += adjustVec;
			EndRotate += adjustVec;
		}
		protected override Boolean Initialize(String[] param)
		{
			// The parameters must include a duration, a repeat count and at least the first value
			// of the vector.
			if(param.Length < 3)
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

			Repeat = CalculateParamFloatAt(1.0f, param[1]);
			Rotate = GetParamVector3(Vector3.zero, param, 2, 3);
			StartRotate = TargetStatus.Rotate;
			EndRotate = Vector3.zero;

			return true;
		}
		protected override void Serialize(System.IO.Stream stream)
		{
			Serializer.Serialize(stream, this);

		}
		protected override CsMotion Deserialize(System.IO.Stream stream)
		{
			return Serializer.Deserialize<Motion_pend>(stream);
		}
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			buffer.Write(StartRotate.ToArray());
			buffer.Write(EndRotate.ToArray());
			buffer.Write(Rotate.ToArray());
			// Repeat is written last as a single float after the three arrays, and both readers
			// take it last.
			buffer.Write(Repeat);
		}
		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartRotate = default(Vector3).FromArray(buffer.Read<float[]>());
			EndRotate = default(Vector3).FromArray(buffer.Read<float[]>());
			Rotate = default(Vector3).FromArray(buffer.Read<float[]>());
			Repeat = buffer.Read<float>();
		}
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add( String.Format("{0} : {1}",strStartRotate, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strEndRotate, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strRotate, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strRepeat, buffer.Read<float>()));
		}
	}
}
