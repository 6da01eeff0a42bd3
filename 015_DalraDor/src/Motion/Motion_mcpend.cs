/*
 * Swings the target's rotation back and forth like a pendulum. Initialize reads a duration and an
 * amplitude for each axis. Lerp turns the current time into an angle taken from a triangle wave
 * and scales each amplitude axis by the sine of that angle. It adds the result to
 * TargetStatus.Rotate and accumulates it in EndRotate.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;

namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcpend : CsMotionLoop
	{
		#region Variable.
		[ProtoMember(1)] private Vector3 Rotate;
		[ProtoMember(2)] private Vector3 StartRotate;
		[ProtoMember(3)] private Vector3 EndRotate;
		#endregion

		#region Constructor.
		public Motion_mcpend () {}
		public Motion_mcpend (CommonVisualStatusSet status, string[] param) : base(status, param) {}
		#endregion

		#region Utility method.
		protected override void Lerp (float nowTime)
		{
			// The added quarter of EndTime is an eighth of the wave period 2*EndTime, which
			// offsets the phase of the swing.
			nowTime = CsMotion.Modulo(nowTime, EndTime) + EndTime/4;
			float wavetime = EndTime*2;

			// The wave value is mapped to an angle in radians. A value of 0.5 gives p = 0 and no
			// rotation, 1 gives π/2 and the full Rotate, and 0 gives -π/2 and the opposite swing.
			float p = (CsMotion.TriWave(nowTime, wavetime) * 2 - 1) * (90 * Mathf.Deg2Rad);
			Vector3 delta = Rotate;
			delta.x *= Mathf.Sin(p);
			delta.y *= Mathf.Sin(p);
			delta.z *= Mathf.Sin(p);

			// Property
			TargetStatus.Rotate += delta;

			// Next Param
			EndRotate += delta;
		}

		protected override bool Initialize (string[] param)
		{
			int length = param.Length;
			if (length < 3) return false;

			// param[0] - time
			if (!CalculateParamTime(param[0], out EndTime)) return false;

			// param[1,2,3] - Rot X, Y, Z
			StartRotate = TargetStatus.Rotate;
			// The amplitudes are read with a zero base, so they are absolute angles, not offsets
			// from StartRotate.
			Rotate = GetParamVector3(Vector3.zero, param, 1, 3);

			// Init
			EndRotate = Vector3.zero;

			return true;
		}
		#endregion

		#region Serialize Unity only.
		protected override void Serialize (Stream stream) => Serializer.Serialize(stream, this);
		protected override CsMotion Deserialize (Stream stream) => Serializer.Deserialize<Motion_mcpend>(stream);

		protected override void Serialize (SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			// The buffer order is StartRotate, EndRotate, then Rotate; DebugDeserialize labels
			// that third vector as the delta rotate.
			buffer.Write(StartRotate.ToArray());
			buffer.Write(EndRotate.ToArray());
			buffer.Write(Rotate.ToArray());
		}

		protected override void Deserialize (SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartRotate = new Vector3().FromArray(buffer.Read<float[]>());
			EndRotate = new Vector3().FromArray(buffer.Read<float[]>());
			Rotate = new Vector3().FromArray(buffer.Read<float[]>());
		}

		protected override void DebugDeserialize (SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			text.Add(string.Format("{0} : {1}", strStartRotate, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndRotate, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strDeltaRotate, new Vector3().FromArray(buffer.Read<float[]>())));
		}
		#endregion
	}
}
