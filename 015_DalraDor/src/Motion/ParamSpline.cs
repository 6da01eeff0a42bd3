/*
 * Two protobuf-serialized structs. ParamSpline holds five float arrays under field numbers 1 to 5.
 * ParamTimeMinMax holds a time with min and max under fields 1 to 3.
 */
using ProtoBuf;

namespace DalraDor.Motion
{
	[ProtoContract]
	public struct ParamSpline
	{
		[ProtoMember(1)]
		public float[] x;
		[ProtoMember(2)]
		public float[] y;
		[ProtoMember(3)]
		public float[] b;
		[ProtoMember(4)]
		public float[] c;
		[ProtoMember(5)]
		public float[] d;
	}

	[ProtoContract]
	public struct ParamTimeMinMax
	{
		[ProtoMember(1)]
		public float time;
		[ProtoMember(2)]
		public float min;
		[ProtoMember(3)]
		public float max;
	}
}
