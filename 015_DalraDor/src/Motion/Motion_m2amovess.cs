/*
 * Subclass of Motion_amovess that sets Type to MotionType.Continue when built from a
 * CommonVisualStatusSet and parameters, but not when built empty. protobuf-net reads and writes it
 * as Motion_m2amovess.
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
	public class Motion_m2amovess : Motion_amovess
	{
		public Motion_m2amovess() : base()
		{
		}

		public Motion_m2amovess( CommonVisualStatusSet status, string[] param ) : base( status, param )
		{
			Type = MotionType.Continue;
		}

		protected override void Serialize( Stream stream )
		{
			Serializer.Serialize( stream, this );
		}

		protected override CsMotion Deserialize( Stream stream )
		{
			return Serializer.Deserialize<Motion_m2amovess>( stream );
		}
	}
}
