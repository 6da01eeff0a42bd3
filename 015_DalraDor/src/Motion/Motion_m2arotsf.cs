/*
 * Subclass of Motion_arotsf that sets Type to MotionType.Continue when built from a
 * CommonVisualStatusSet and parameters, but not when built empty. protobuf-net reads and writes it
 * as Motion_m2arotsf.
 */
using ProtoBuf;
using System;
using System.IO;
using DalraDor.Motion;
using DalraDor.Status;
using UnityEngine;

namespace DalraDor.Motion
{
	[ProtoContract]
	public class Motion_m2arotsf : Motion_arotsf
	{
		public Motion_m2arotsf() : base()
		{
		}

		public Motion_m2arotsf( CommonVisualStatusSet status, string[] param ) : base( status, param )
		{
			Type = MotionType.Continue;
		}

		protected override void Serialize( Stream stream )
		{
			Serializer.Serialize( stream, this );
		}

		protected override CsMotion Deserialize( Stream stream )
		{
			return Serializer.Deserialize<Motion_m2arotsf>( stream );
		}
	}
}
