/*
 * Applies the same cycled offset movement as Motion_mcmove, with one change: each axis of the step
 * is rounded to a whole number and cut down to a multiple of Step before it is added. The step
 * goes to TargetStatus.Position and also accumulates in EndPosition. Initialize reads a duration,
 * a target vector and an optional step size. The buffer methods write Step after the three
 * vectors.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;


namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcmovest : CsMotionLoop
	{
		#region Variable.
		[ProtoMember(1)] private Vector3 StartPosition;
		[ProtoMember(2)] private Vector3 DeltaPosition;
		[ProtoMember(3)] private Vector3 EndPosition;

		[ProtoMember(4)] private int Step;
		#endregion


		#region Constructor.
		public Motion_mcmovest () {}
		public Motion_mcmovest (CommonVisualStatusSet status, string[] param) : base (status, param) {}
		#endregion


		#region Utility method.
		protected override void Lerp (float nowTime)
		{
			nowTime = CsMotion.Modulo(nowTime, EndTime);
			// The elapsed fraction of the cycle scales DeltaPosition linearly before the step
			// rounding.
			Vector3 delta = Vector3.Lerp(Vector3.zero, DeltaPosition, nowTime/EndTime);

			// ステップ分の数値に切り捨て
			int dx = ( (int) Mathf.Round(delta.x) ) / Step * Step;
			// Integer division truncates toward zero: with Step 10, 37.6 rounds to 38 and becomes
			// 30, and -37.6 becomes -30. A negative Step gives the same results, because its sign
			// cancels out.
			int dy = ( (int) Mathf.Round(delta.y) ) / Step * Step;
			int dz = ( (int) Mathf.Round(delta.z) ) / Step * Step;
			delta.x = dx;
			delta.y = dy;
			delta.z = dz;

			// Property
			TargetStatus.Position += delta;

			// Next Param
			EndPosition += delta;
		}

		protected override bool Initialize (string[] param)
		{
			int length = param.Length;
			if (length < 2) return false;

			// param[0] - time
			if (!CalculateParamTime(param[0], out EndTime)) return false;

			// param[1,2,3] - StartPos or RelativePos
			StartPosition = TargetStatus.Position;
			DeltaPosition = GetParamVector3(StartPosition, param, 1, 3) - StartPosition;

			// Init
			EndPosition = Vector3.zero;

			// param[4] - Step
			Step = 1;
			if (length >= 5)
			{
				Step = CalculateParamIntAt(1, param[4]);
				// A zero step would divide by zero in Lerp, so it falls back to 1.
				if (Step == 0) Step = 1;
			}

			return true;
		}
		#endregion


		#region Serialize Unity only.
		protected override void Serialize (Stream stream) => Serializer.Serialize(stream, this);
		protected override CsMotion Deserialize (Stream stream) => Serializer.Deserialize<Motion_mcmovest>(stream);

		protected override void Serialize (SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(StartPosition.ToArray());
			buffer.Write(EndPosition.ToArray());
			buffer.Write(DeltaPosition.ToArray());
			// Step follows the vectors in the buffer, and all three buffer methods keep that
			// order.
			buffer.Write(Step);
		}

		protected override void Deserialize (SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartPosition = new Vector3().FromArray(buffer.Read<float[]>());
			EndPosition = new Vector3().FromArray(buffer.Read<float[]>());
			DeltaPosition = new Vector3().FromArray(buffer.Read<float[]>());
			Step = buffer.Read<int>();
		}

		protected override void DebugDeserialize (SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			text.Add(string.Format("{0} : {1}", strStartPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strDeltaPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strStep, buffer.Read<int>()));
		}
		#endregion
	}
}
