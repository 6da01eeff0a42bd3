/*
 * Oscillates the target's position along a vector for a set time. Initialize reads a duration, a
 * repeat count and the offset vector DeltaPosition. Lerp scales DeltaPosition by a TriWave value
 * and adds it to TargetStatus.Position, keeping only the latest offset in EndPosition. At or after
 * EndTime, Lerp returns without changing anything. State is saved through protobuf-net or a
 * SerializeBuffer read in write order.
 */
namespace DalraDor.Motion
{
	using ProtoBuf;
	using global::DalraDor.File;
	using global::DalraDor.Status;
	using System;
	using UnityEngine;
	
	[ProtoContract]
	[ProtoInclude(311, typeof(Motion_m2shake))]
	public class Motion_shake : CsMotionOneShot
	{
		/// <summary>
		/// The protobuf field numbers are what saved streams match on, so they must stay as they
		/// are even though they are out of declaration order.
		/// </summary>
		[ProtoMember(2)] Vector3 StartPosition;
		[ProtoMember(4)] Vector3 EndPosition;
		[ProtoMember(3)] Vector3 DeltaPosition;
		[ProtoMember(1)] Single Repeat;

		public Motion_shake()
		{
		}

		public Motion_shake(CommonVisualStatusSet status, string[] param) : base(status, param) { }

		protected override void Lerp(float nowTime)
		{
			if(nowTime >= EndTime)
			{
				return;
			}
			// モーション実効
			Single twHz = EndTime * 2.0f;
			// The wave period is EndTime * 2 / Repeat: EndTime 1 and Repeat 4 give a period of
			// 0.5.
			Single val = TriWave(nowTime % EndTime, twHz / Repeat);
			Vector3 diffVec = DeltaPosition * val;

			// 仕様変更しアタッチ扱いにして実行時に状態を変えないようにしてみる。
			TargetStatus.Position += diffVec;

			// EndPosition is overwritten each call rather than summed, so it holds only the offset
			// from the last call.
			EndPosition = diffVec;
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

			StartPosition = TargetStatus.Position;
			Repeat = CalculateParamFloatAt(0f, param[1]);
			// The vector is read from index 2 onward, with zero passed as its default.
			DeltaPosition = GetParamVector3(Vector3.zero, param, 2, 3);
			EndPosition = Vector3.zero;

			return true;
		}
		protected override void Serialize(System.IO.Stream stream)
		{
			Serializer.Serialize(stream, this);

		}
		protected override CsMotion Deserialize(System.IO.Stream stream)
		{
			return Serializer.Deserialize<Motion_shake>(stream);
		}
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			buffer.Write(StartPosition.ToArray());
			buffer.Write(EndPosition.ToArray());
			buffer.Write(DeltaPosition.ToArray());
			// Repeat goes last, as a single float after the three vector arrays.
			buffer.Write(Repeat);
		}
		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			EndPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			DeltaPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			Repeat = buffer.Read<float>();
		}
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			text.Add( String.Format("{0} : {1}",strStartPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strEndPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strDeltaPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strRepeat, buffer.Read<float>()));
		}
	}
}
