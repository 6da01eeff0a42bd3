/*
 * Moves the target's anchor in a straight line over EndTime, from its value at start toward an
 * absolute position given by the parameters. Initialize stores the start anchor and the delta to
 * the target. Lerp adds the interpolated share of that delta to TargetStatus.Anchor. The vectors
 * are saved as protobuf-net members and through the SerializeBuffer methods, and the buffer order
 * differs from the protobuf member numbering.
 */
using System.IO;
using UnityEngine;
using ProtoBuf;
using DalraDor.Status;

namespace DalraDor.Motion
{
	/// <summary>
	/// 絶対座標移動
	/// </summary>
	[ProtoContract]
	[ProtoInclude(309, typeof(Motion_m2base))]
	public class Motion_mbase : CsMotionOneShot
	{
		#region Members

		[ProtoMember(1)]
		Vector3 StartPosition;

		[ProtoMember(2)]
		Vector3 DeltaPosition;

		[ProtoMember(3)]
		Vector3 EndPosition;

		#endregion


		#region Constructor

		public Motion_mbase()
		{
		}

		public Motion_mbase(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{
		}

		#endregion


		protected override void Lerp(float nowTime)
		{
			// Vector3.Lerp clamps the rate, so the offset stops at DeltaPosition: with anchor
			// (0,0,0), target (100,50,0) and EndTime 1, nowTime 0.25 gives (25,12.5,0).
			Vector3 pos = Vector3.Lerp(Vector3.zero, DeltaPosition, nowTime / EndTime);

			// The offset is added, not assigned, so the result depends on what TargetStatus.Anchor
			// holds when Lerp runs.
			TargetStatus.Anchor += pos;

			EndPosition += pos;
		}

		protected override bool Initialize(string[] param)
		{
			// Needs the duration plus at least one coordinate parameter.
			if (param.Length < 2) return false;

			if (!CalculateParamTime(param[0], out EndTime)) return false;

			if (EndTime == 0.0f) EndTime = 1.0f / 60.0f;

			// The anchor, not Position, is both the start point and the value that Lerp moves.
			StartPosition = TargetStatus.Anchor;

			// The parameters give the destination; storing the difference lets Lerp begin from a
			// zero offset.
			DeltaPosition = GetParamVector3(StartPosition, param, 1, 3) - StartPosition;

			EndPosition = Vector3.zero;

			return true;
		}

		protected override void Serialize(Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return Serializer.Deserialize<Motion_mbase>(stream);
		}

		protected override void Serialize(global::DalraDor.File.SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			// The buffer order is Start, End, Delta, unlike the protobuf numbering of Start 1,
			// Delta 2, End 3, and Deserialize and DebugDeserialize must follow the buffer order.
			buffer.Write(StartPosition.ToArray());
			buffer.Write(EndPosition.ToArray());
			buffer.Write(DeltaPosition.ToArray());
		}

		protected override void Deserialize(global::DalraDor.File.SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			EndPosition = default(Vector3).FromArray(buffer.Read<float[]>());
			DeltaPosition = default(Vector3).FromArray(buffer.Read<float[]>());
		}

		protected override void DebugDeserialize(global::DalraDor.File.SerializeBuffer buffer, global::DalraDor.File.SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			// Reads in the same Start, End, Delta sequence as Deserialize and only formats each
			// value into the debug text.
			text.Add(string.Format("{0} : {1}", strStartPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strDeltaPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
		}
	}
}
