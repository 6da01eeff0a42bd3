/*
 * Stores one timed offset vector and its binary form: a float time, then the vector as a float
 * array, with arrays prefixed by an int count.
 */
using ProtoBuf;
using UnityEngine;
using DalraDor.File;

namespace DalraDor.Motion
{
	[ProtoContract]
	public struct ParamQuake
	{
		[ProtoMember(1)] public float time;
		[ProtoMember(2)] public Vector3 vec;

		public void Serialize(SerializeBuffer buffer)
		{
			buffer.Write(time);
			buffer.Write(vec.ToArray());
		}
		public void Deserialize(SerializeBuffer buffer)
		{
			time = buffer.Read<float>();
			vec = new Vector3().FromArray(buffer.Read<float[]>());
		}

		public static void SerializeArray(SerializeBuffer buffer, ParamQuake[] array)
		{
			int length = array.Length;
			buffer.Write(length);

			foreach (ParamQuake param in array)
			{
				param.Serialize(buffer);
			}
		}

		public static ParamQuake[] DeserializeArray(SerializeBuffer buffer)
		{
			int length = buffer.Read<int>();

			ParamQuake[] array = new ParamQuake[length];

			for (int i = 0; i < length; ++i)
			{
				// Array elements are variables, so Deserialize fills each struct in place. A
				// stored count of 0 gives an empty array, and a negative count makes the
				// allocation throw.
				array[i].Deserialize(buffer);
			}

			return array;
		}
	}
}
