/*
 * Jolts the target's position through a list of fixed offsets, each held for its own span of time.
 * Initialize parses each parameter string as comma-separated time, x, y and z into a ParamQuake
 * node, and sums the converted times into EndTime. Lerp finds the node whose span contains
 * nowTime, adds that node's vector to TargetStatus.Position and sums it into EndPosition. State is
 * saved through protobuf-net or the SerializeBuffer path.
 */
namespace DalraDor.Motion
{
	using ProtoBuf;
	using global::DalraDor.File;
	using global::DalraDor.Status;
	using System;
	using UnityEngine;

	[ProtoContract]
	[ProtoInclude(310, typeof(Motion_m2quake))]
	public class Motion_quake : CsMotionOneShot
	{
		[ProtoMember(1)] ParamQuake[] ParamNode;
		[ProtoMember(2)] Vector3 EndPosition;

		public Motion_quake()
		{
		}

		public Motion_quake(CommonVisualStatusSet status, String[] param) : base(status, param) { }

		protected override void Lerp(float nowTime)
		{
			// SetUpdate runs before the IsTerminate check, so it is still called after the motion
			// has ended.
			TargetStatus.SetUpdate();

			if(IsTerminate)
			{
				return; 
			}

			int paramId =0;
			Single iTime = 0;
			// The loop keeps a running sum of node times. With times 0.1 and 0.2 and nowTime 0.15,
			// it stops at node 1 because 0.1 + 0.2 > 0.15.
			for(paramId=0; paramId < ParamNode.Length; paramId++)
			{
				iTime += ParamNode[paramId].time;
				if(iTime > nowTime)
				{
					break;
				}
			}
			// Once nowTime reaches the total time, the loop ends with paramId equal to Length and
			// no offset is applied.
			if(paramId < ParamNode.Length)
			{
				Vector3 adjustVec = ParamNode[paramId].vec;
				TargetStatus.Position += adjustVec;
				EndPosition += adjustVec;
			}
		}

		protected override Boolean Initialize(String[] param)
		{

			int length = param.Length;
			if(length == 0)
			{
				return false;
			}
			// One node is made per parameter string, and any piece that is missing leaves its
			// value at zero.
			ParamNode = new ParamQuake[length];
			EndTime = 0;
			for(int i = 0; i < length; i ++)
			{
				ParamQuake node;
				node.time = 0f;
				node.vec = Vector3.zero;
				String[] blocks = param[i].Split(',');
				if(blocks.Length >= 1)
				{
					node.time = CalculateParamFloatAt(0f, blocks[0]);
					// Negative times are clamped to zero before ConvertTime, so no node can
					// shorten the total.
					if(node.time < 0)
					{
						node.time = 0f;
					}
					node.time = ConvertTime(node.time);
				}
				if(blocks.Length >= 2)
				{
					node.vec.x = CalculateParamFloatAt(0f, blocks[1]);
				}
				if(blocks.Length >= 3)
				{
					node.vec.y = CalculateParamFloatAt(0f, blocks[2]);
				}
				if(blocks.Length >= 4)
				{
					node.vec.z = CalculateParamFloatAt(0f, blocks[3]);
				}
				ParamNode[i] = node;

				// EndTime is the sum of all converted node times, which is the span the lookup in
				// Lerp walks through.
				EndTime += node.time;
			}
			EndPosition = Vector3.zero;

			return true;
		}
		protected override void Serialize(System.IO.Stream stream)
		{
			Serializer.Serialize(stream, this);

		}
		protected override CsMotion Deserialize(System.IO.Stream stream)
		{
			return Serializer.Deserialize<Motion_quake>(stream);
		}
		protected override void Serialize(SerializeBuffer buffer)
		{
			base.Serialize(buffer);
			ParamQuake.SerializeArray(buffer, ParamNode);
			buffer.Write(EndPosition.ToArray());
		}
		protected override void Deserialize(SerializeBuffer buffer)
		{
			base.Deserialize(buffer);
			ParamNode = ParamQuake.DeserializeArray(buffer);
			EndPosition = default(Vector3).FromArray(buffer.Read<float[]>());

		}
		protected override void DebugDeserialize(SerializeBuffer buffer, SaveDebugText text)
		{
			base.DebugDeserialize(buffer, text);
			// The array is read only to move the buffer past it; its values are not written to the
			// text.
			ParamQuake.DeserializeArray(buffer);
			text.Add("quake params");
			text.Add( String.Format("{0} : {1}",strEndPosition, default(Vector3).FromArray(buffer.Read<float[]>())));
		}

	}
}
