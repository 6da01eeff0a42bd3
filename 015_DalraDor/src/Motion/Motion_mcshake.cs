/*
 * Shakes the target along a fixed offset vector for EndTime, then pauses for Delay, and repeats.
 * Initialize reads a duration, a repeat count, the offset and an optional delay. Lerp scales
 * DeltaPosition by a triangle-wave value and adds the result to TargetStatus.Position and
 * EndPosition, but only during the active part of each cycle.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;


namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcshake : CsMotionLoop
	{
		#region Variable.
		[ProtoMember(1)] private float Repeat;
		[ProtoMember(2)] private Vector3 DeltaPosition;
		[ProtoMember(3)] private Vector3 StartPosition;
		[ProtoMember(4)] private Vector3 EndPosition;

		[ProtoMember(5)] private float Delay;
		#endregion


		#region Constructor.
		public Motion_mcshake () {}
		public Motion_mcshake (CommonVisualStatusSet status, string[] param) : base (status, param) {}
		#endregion


		#region Utility method.
		protected override void Lerp (float nowTime)
		{
			float wavetime = EndTime*2;
			float endTime = EndTime;
			float totalTime = endTime + Delay;

			// This uses the C# remainder operator rather than CsMotion.Modulo, so a negative time
			// keeps its sign.
			nowTime = nowTime % totalTime;

			if (nowTime < endTime)
			{
				// Repeat divides the wave period: EndTime 1000 and Repeat 4 give a period of
				// 2000/4 = 500.
				float alpha = CsMotion.TriWave(nowTime, wavetime/Repeat);
				Vector3 delta = DeltaPosition * alpha;

				// Property
				TargetStatus.Position += delta;

				// Next Param
				EndPosition += delta;
			}
		}

		protected override bool Initialize (string[] param)
		{
			int length = param.Length;
			if (length < 2) return false;

			// param[0] - time/endtime
			if (!CalculateParamTime(param[0], out EndTime)) return false;

			// param[1] - repeat
			Repeat = CalculateParamFloatAt(0, param[1]);

			// param[2,3,4] - Pos X, Y, Z
			DeltaPosition = GetParamVector3(Vector3.zero, param, 2, 3);

			// param[5] - delay
			if(length >= 6)
			{
				// Delay is read as a plain float, not through CalculateParamTime as the duration
				// is. Without a sixth param it keeps its prior value, which is 0 on a new object.
				Delay = CalculateParamFloatAt(0, param[5]);
			}

			StartPosition = TargetStatus.Position;

			// Init
			EndPosition = Vector3.zero;

			return true;
		}
		#endregion


		#region Serialize Unity only.
		protected override void Serialize (Stream stream) => Serializer.Serialize(stream, this);
		protected override CsMotion Deserialize (Stream stream) => Serializer.Deserialize<Motion_mcshake>(stream);

		protected override void Serialize (SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			// The buffer order is the three vectors, then Repeat, then Delay; both read methods
			// must follow it.
			buffer.Write(StartPosition.ToArray());
			buffer.Write(EndPosition.ToArray());
			buffer.Write(DeltaPosition.ToArray());
			buffer.Write(Repeat);
			buffer.Write(Delay);
		}

		protected override void Deserialize (SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartPosition = new Vector3().FromArray(buffer.Read<float[]>());
			EndPosition = new Vector3().FromArray(buffer.Read<float[]>());
			DeltaPosition = new Vector3().FromArray(buffer.Read<float[]>());
			Repeat = buffer.Read<float>();
			Delay = buffer.Read<float>();
		}

		protected override void DebugDeserialize (SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			text.Add(string.Format("{0} : {1}", strStartPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strDeltaPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strRepeat, buffer.Read<float>()));
			text.Add(string.Format("{0} : {1}", strDelay, buffer.Read<float>()));
		}
		#endregion
	}
}
