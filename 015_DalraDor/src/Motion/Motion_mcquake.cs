/*
 * Shakes the target through a repeating list of fixed position offsets, holding each offset for
 * its own duration. Initialize parses each param as "time,x,y,z" into a ParamQuake node and sets
 * EndTime to the sum of the node times. Lerp finds the node that covers the wrapped time and adds
 * that node's vector to TargetStatus.Position and to EndPosition.
 */
using System.IO;
using ProtoBuf;
using UnityEngine;
using DalraDor.File;
using DalraDor.Status;


namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_mcquake : CsMotionLoop
	{
		#region Variable.
		[ProtoMember(1)] private ParamQuake[] ParamNode;
		[ProtoMember(2)] private Vector3 StartPosition;
		[ProtoMember(3)] private Vector3 EndPosition;
		#endregion


		#region Constructor.
		public Motion_mcquake () {}
		public Motion_mcquake (CommonVisualStatusSet status, string[] param) : base (status, param) {}
		#endregion


		#region Utility method.
		protected override void Lerp (float nowTime)
		{
			// IsTerminate comes from the base class; once it is set, no further offset is applied.
			if (IsTerminate) return;
			nowTime = CsMotion.Modulo(nowTime, EndTime);

			int count;
			float CurrentTime = 0.0f;
			// The loop walks the cumulative durations. With node times 100 and 200 and a wrapped
			// time of 150, it stops at the second node, because 100 is not past 150 but 300 is.
			for (count = 0; count < ParamNode.Length; count++)
			{
				CurrentTime += ParamNode[count].time;
				if (CurrentTime > nowTime)
					break;
			}
			// If no node's end passes the time, the first node is used.
			if (count == ParamNode.Length) count = 0;

			Vector3 delta = ParamNode[count].vec;

			// Property
			TargetStatus.Position += delta;

			// Next Param
			EndPosition += delta;
		}

		protected override bool Initialize (string[] param)
		{
			int length = param.Length;
			if (length == 0) return false;

			ParamNode = new ParamQuake[length];

			EndTime = 0;

			for (int i=0; i<length; i++)
			{
				// ParamQuake is a value type, so Node is built field by field and then copied into
				// the array.
				ParamQuake Node;
				Node.time = 0;
				Node.vec = Vector3.zero;

				string[] split = param[i].Split(',');
				int splitLength = split.Length;

				if (splitLength >= 1)
				{
					CalculateParamTime(split[0], out Node.time);
					// A time whose integer part is negative is reset to 0; ConvertTime then
					// converts it.
					if ((int)Node.time < 0) Node.time = 0;
					Node.time = ConvertTime(Node.time);
				}

				if (splitLength >= 2)
				{
					// Components that are missing from the split string stay 0.
					Node.vec.x = CalculateParamFloatAt(0, split[1]);
				}

				if (splitLength >= 3)
				{
					Node.vec.y = CalculateParamFloatAt(0, split[2]);
				}

				if (splitLength >= 4)
				{
					Node.vec.z = CalculateParamFloatAt(0, split[3]);
				}

				ParamNode[i] = Node;
				// EndTime ends up as the full cycle length that Lerp wraps by.
				EndTime += Node.time;
			}

			StartPosition = TargetStatus.Position;

			// Init
			EndPosition = Vector3.zero;

			return true;
		}
		#endregion


		#region Serialize Unity only.
		protected override void Serialize (Stream stream) => Serializer.Serialize(stream, this);
		protected override CsMotion Deserialize (Stream stream) => Serializer.Deserialize<Motion_mcquake>(stream);

		protected override void Serialize (SerializeBuffer buffer)
		{
			base.Serialize(buffer);

			buffer.Write(StartPosition.ToArray());
			// The node array sits between the two vectors in the buffer.
			ParamQuake.SerializeArray(buffer, ParamNode);
			buffer.Write(EndPosition.ToArray());
		}

		protected override void Deserialize (SerializeBuffer buffer)
		{
			base.Deserialize(buffer);

			StartPosition = new Vector3().FromArray(buffer.Read<float[]>());
			ParamNode = ParamQuake.DeserializeArray(buffer);
			EndPosition = new Vector3().FromArray(buffer.Read<float[]>());
		}

		protected override void DebugDeserialize (SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);

			text.Add(string.Format("{0} : {1}", strStartPosition, new Vector3().FromArray(buffer.Read<float[]>())));
			// The nodes are read only to move the buffer past them, so the end position that
			// follows is read from the right place; the text gets only a marker line.
			ParamQuake.DeserializeArray(buffer);
			text.Add("quake params");
			text.Add(string.Format("{0} : {1}", strEndPosition, new Vector3().FromArray(buffer.Read<float[]>())));
		}
		#endregion
	}
}
