/*
 * Moves the target's position in a straight line over a set time, as a one-shot motion. Initialize
 * reads a duration and a target vector from the parameter strings and records the current position
 * as the start. Lerp then adds the interpolated offset from that start to TargetStatus.Position
 * for the time it is given. State is saved either through protobuf-net on a stream or field by
 * field into a SerializeBuffer, and the buffer readers must take values in the order the writer
 * put them in.
 */
namespace DalraDor.Motion
{
	using ProtoBuf;
	using global::DalraDor.File;
	using global::DalraDor.Status;
	using System;
	using UnityEngine;

	[ProtoContract]
	[ProtoInclude(301, typeof(Motion_m2move))]
	public class Motion_move : CsMotionOneShot
	{
		[ProtoMember(1)] Vector3 StartPosition;
		[ProtoMember(2)] Vector3 EndPosition;
		[ProtoMember(3)] Vector3 Position;

		public Motion_move()
		{

		}
		public Motion_move(CommonVisualStatusSet status, string[] param) : base(status, param) { }

		protected override void Lerp(float nowTime)
		{
			// モーション実効
			Vector3 adjustVec;	// 実際に編集する座標値モーション中は差分
			// At or past EndTime, the full offset EndPosition - StartPosition is applied and
			// Position holds the absolute end point; before that, Position holds only the offset.
			if(nowTime >= EndTime)
			{
				adjustVec = EndPosition - StartPosition ;
				TargetStatus.Position += adjustVec;
				Position = EndPosition;
				return;
			}
			// This is an offset from the start: start (0,0,0), end (10,0,0), EndTime 2 and nowTime
			// 0.5 give (2.5,0,0).
			Vector3 pos = Vector3.Lerp(StartPosition , EndPosition, nowTime / EndTime) - StartPosition;
			adjustVec = pos;
			Position = pos;
			TargetStatus.Position += adjustVec;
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

			// A zero duration is replaced by 1/60 so that nowTime / EndTime in Lerp never divides
			// by zero.
			if(EndTime == 0)
			{
				EndTime = 0.016666668f;
			}

			StartPosition = TargetStatus.Position;
			EndPosition = GetParamVector3(StartPosition, param, 1, 3);

			Position = StartPosition;
			return true;
		}
		protected override void Serialize(System.IO.Stream stream)
		{
			Serializer.Serialize(stream, this);

		}
		protected override CsMotion Deserialize(System.IO.Stream stream)
		{
			return Serializer.Deserialize<Motion_move>(stream);
		}
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			// The write order is StartPosition, EndPosition, Position, and Deserialize and
			// DebugDeserialize read in that same order.
			buffer.Write(StartPosition.ToArray());
			buffer.Write(EndPosition.ToArray());
			buffer.Write(Position.ToArray());
		}
		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			StartPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			EndPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			Position = default(Vector3).FromArray(buffer.Read<float[]>());

		}
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			// Reads the same three vectors as Deserialize, but only to write them out as text.
			text.Add( String.Format("{0} : {1}",strStartPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strEndPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add( String.Format("{0} : {1}",strPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
		}

	}
}
