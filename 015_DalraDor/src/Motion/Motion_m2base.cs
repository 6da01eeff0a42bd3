/*
 * Subclass of Motion_mbase that sets Type to MotionType.Continue when built from a
 * CommonVisualStatusSet and parameters, but not when built empty. protobuf-net reads and writes it
 * as Motion_m2base.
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
	public class Motion_m2base : Motion_mbase
	{
		public Motion_m2base() : base()
		{
		}

		public Motion_m2base( CommonVisualStatusSet status, string[] param ) : base( status, param )
		{
			Type = MotionType.Continue;
		}

		protected override void Serialize( Stream stream )
		{
			Serializer.Serialize( stream, this );
		}

		protected override CsMotion Deserialize( Stream stream )
		{
			return Serializer.Deserialize<Motion_m2base>( stream );
		}
	}
}
