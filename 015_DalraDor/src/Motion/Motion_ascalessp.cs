/*
 * Runs the same S-curve scale change as Motion_ascaless, with Initialize and Lerp inherited
 * unchanged, but constructs with TerminateOnEndPoint cleared. It supplies only its own
 * protobuf-net type for stream serialization.
 */
using System.IO;
using UnityEngine;
using ProtoBuf;
using DalraDor.Status;

namespace DalraDor.Motion
{
	/// <summary>
	/// 拡大率変化 - 終了コマンド無し
	/// </summary>
	[ProtoContract]
	[ProtoInclude(366, typeof(Motion_m2ascalessp))]
	public class Motion_ascalessp : Motion_ascaless
	{
		public Motion_ascalessp()
		{
		}

		public Motion_ascalessp(CommonVisualStatusSet status, string[] param)
			: base(status, param)
		{
			// Set after the base constructor returns, so it overrides the base value; the
			// parameterless constructor does not set it.
			TerminateOnEndPoint = false;
		}

		protected override void Serialize(Stream stream)
		{
			Serializer.Serialize(stream, this);
		}

		protected override CsMotion Deserialize(Stream stream)
		{
			return Serializer.Deserialize<Motion_ascalessp>(stream);
		}
	}
}
