/*
 * Subclass of Motion_amovesf that sets Type to MotionType.Continue when built from a
 * CommonVisualStatusSet and parameters, but not when built empty. protobuf-net reads and writes it
 * as Motion_m2amovesf.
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
	public class Motion_m2amovesf : Motion_amovesf
	{
		public Motion_m2amovesf() : base()
		{
		}

		public Motion_m2amovesf( CommonVisualStatusSet status, string[] param ) : base( status, param )
		{
			Type = MotionType.Continue;
		}

		protected override void Serialize( Stream stream )
		{
			Serializer.Serialize( stream, this );
		}

		protected override CsMotion Deserialize( Stream stream )
		{
			return Serializer.Deserialize<Motion_m2amovesf>( stream );
		}
	}
}
