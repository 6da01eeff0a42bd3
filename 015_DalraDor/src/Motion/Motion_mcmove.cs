/*
 * Moves the target by a growing fraction of a fixed offset over each cycle of EndTime, then
 * restarts. Initialize takes a duration and a target vector and stores the offset from the current
 * position. Each Lerp call adds the computed step to TargetStatus.Position and adds the same step
 * to EndPosition, which starts at zero. The buffer methods read and write the three vectors in one
 * fixed order.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;


namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcmove : CsMotionLoop
	{
		#region Variable.
		[ProtoMember(1)] private Vector3 StartPosition;
		[ProtoMember(2)] private Vector3 DeltaPosition;
		[ProtoMember(3)] private Vector3 EndPosition;
		#endregion


		#region Constructor.
		public Motion_mcmove () {}
		public Motion_mcmove (CommonVisualStatusSet status, string[] param) : base (status, param) {}
		#endregion


		#region Utility method.
		protected override void Lerp (float nowTime)
		{
			nowTime = CsMotion.Modulo(nowTime, EndTime);
			// A wrapped time of 0.5 with EndTime 2 gives a fraction of 0.25, so a DeltaPosition of
			// (100,0,0) yields a step of (25,0,0).
			Vector3 delta = Vector3.Lerp(Vector3.zero, DeltaPosition, nowTime/EndTime);

			// Property
			TargetStatus.Position += delta;

			// Next Param
			EndPosition += delta;
		}

		protected override bool Initialize (string[] param)
		{
			int length = param.Length;
			// Only the time and at least one vector entry are required; GetParamVector3 takes the
			// rest from its base value.
			if (length < 2) return false;

			// param[0] - time
			if (!CalculateParamTime(param[0], out EndTime)) return false;

			// param[1,2,3] - StartPos or RelativePos
			StartPosition = TargetStatus.Position;
			// Subtracting the start position makes DeltaPosition an offset rather than an absolute
			// position.
			DeltaPosition = GetParamVector3(StartPosition, param, 1, 3) - StartPosition;

			// Init
			EndPosition = Vector3.zero;

			return true;
		}
		#endregion


		#region Serialize Unity only.
		protected override void Serialize (Stream stream) => Serializer.Serialize(stream, this);
		protected override CsMotion Deserialize (Stream stream) => Serializer.Deserialize<Motion_mcmove>(stream);

		protected override void Serialize (SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			// The buffer order (start, end, delta) differs from the ProtoMember order; Deserialize
			// and DebugDeserialize must read in this same order.
			buffer.Write(StartPosition.ToArray());
			buffer.Write(EndPosition.ToArray());
			buffer.Write(DeltaPosition.ToArray());
		}

		protected override void Deserialize (SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartPosition = new Vector3().FromArray(buffer.Read<float[]>());
			EndPosition = new Vector3().FromArray(buffer.Read<float[]>());
			DeltaPosition = new Vector3().FromArray(buffer.Read<float[]>());
		}

		protected override void DebugDeserialize (SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			text.Add(string.Format("{0} : {1}", strStartPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strDeltaPosition, new Vector3().FromArray(buffer.Read<float[]>())));
		}
		#endregion
	}
}
