/*
 * Runs the same ease-out scale change as Motion_ascalefs, with Initialize and Lerp inherited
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
	[ProtoInclude(362, typeof(Motion_m2ascalefsp))]
	public class Motion_ascalefsp : Motion_ascalefs
	{
		public Motion_ascalefsp()
		{
		}

		public Motion_ascalefsp(CommonVisualStatusSet status, string[] param)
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
			return Serializer.Deserialize<Motion_ascalefsp>(stream);
		}
	}
}
