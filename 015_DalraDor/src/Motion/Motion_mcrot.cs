/*
 * Spins the target continuously, turning each axis a full 360 degrees over its own period.
 * Initialize reads up to three integer periods and converts them with ConvertTime. It sets
 * loopTime from the least common multiple of the raw integers. Lerp wraps the time by loopTime and
 * adds each axis's current angle to TargetStatus.Rotate and EndRotate.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;


namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcrot : CsMotionLoop
	{
		#region Variable.
		[ProtoMember(1)] private Vector3 RotTime;
		[ProtoMember(2)] private float loopTime;
		[ProtoMember(3)] private Vector3 StartRotate;
		[ProtoMember(4)] private Vector3 EndRotate;
		#endregion


		#region Constructor.
		public Motion_mcrot () {}
		public Motion_mcrot (CommonVisualStatusSet status, string[] param) : base (status, param) {}
		#endregion


		#region Utility method.
		protected override void Lerp (float nowTime)
		{
			// The time is wrapped first by loopTime and then, inside the loop, by each axis's own
			// period.
			nowTime = CsMotion.Modulo(nowTime, loopTime);

			Vector3 RotTemp = new Vector3(0, 0, 0);
			for (int n = 0; n < 3; n++)
			{
				float t = 0;
				// An axis whose period is 0 or less stays at 0 degrees. With RotTime.x 3 and a
				// wrapped time of 1.5, t is 0.5 and the X delta is 180.
				if(RotTime[n] > 0) t = CsMotion.Modulo(nowTime, RotTime[n]) / RotTime[n];
				RotTemp[n] = 360 * t;
			}

			Vector3 delta = RotTemp;

			// Property
			TargetStatus.Rotate += delta;

			// Next Param
			EndRotate += delta;
		}

		protected override bool Initialize (string[] param)
		{
			int length = param.Length;
			// At least two periods are needed; the third defaults to 0, which leaves the Z axis
			// still.
			if (length < 2) return false;

			// param[0,1,2] - ex. 5000,3000,2000 => 5,3,2 -> lcm=30 period.
			int rottime0=0, rottime1=0, rottime2=0;
			if(length >=1) rottime0 = CalculateParamIntAt(0, param[0]);
			if(length >=2) rottime1 = CalculateParamIntAt(0, param[1]);
			if(length >=3) rottime2 = CalculateParamIntAt(0, param[2]);

			int lcm = CsMotion.GetLcm(rottime0, rottime1);
			lcm = CsMotion.GetLcm(lcm, rottime2);
			// The least common multiple is taken on the unconverted integers, and only then passed
			// through ConvertTime.
			loopTime = ConvertTime(lcm);


			// param[0 ~ 2] - RotTime
			RotTime.x = ConvertTime(rottime0);
			RotTime.y = ConvertTime(rottime1);
			RotTime.z = ConvertTime(rottime2);

			StartRotate = TargetStatus.Rotate;

			// Init
			EndRotate = Vector3.zero;
			return true;
		}
		#endregion


		#region Serialize Unity only.
		protected override void Serialize (Stream stream) => Serializer.Serialize(stream, this);
		protected override CsMotion Deserialize (Stream stream) => Serializer.Deserialize<Motion_mcrot>(stream);

		protected override void Serialize (SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			// The buffer order is start, end, RotTime, then loopTime, and both read methods follow
			// it.
			buffer.Write(StartRotate.ToArray());
			buffer.Write(EndRotate.ToArray());
			buffer.Write(RotTime.ToArray());
			buffer.Write(loopTime);
		}

		protected override void Deserialize (SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartRotate = new Vector3().FromArray(buffer.Read<float[]>());
			EndRotate = new Vector3().FromArray(buffer.Read<float[]>());
			RotTime = new Vector3().FromArray(buffer.Read<float[]>());
			loopTime = buffer.Read<float>();
		}

		protected override void DebugDeserialize (SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			text.Add(string.Format("{0} : {1}", strStartRotate, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strEndRotate, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strRotTime, new Vector3().FromArray(buffer.Read<float[]>())));
			text.Add(string.Format("{0} : {1}", strLoopTime, buffer.Read<float>()));
		}
		#endregion
	}
}
