/*
 * Subclass of Motion_move that, unlike its sibling motion classes, sets Type to
 * MotionType.Continue in both constructors, so an empty instance also starts as Continue.
 * protobuf-net reads and writes it as Motion_m2move.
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
	public class Motion_m2move : Motion_move
	{
		public Motion_m2move() : base()
		{
			Type = MotionType.Continue;
		}

		public Motion_m2move( CommonVisualStatusSet status, string[] param ) : base( status, param )
		{
			Type = MotionType.Continue;
		}

		protected override void Serialize( Stream stream )
		{
			Serializer.Serialize( stream, this );
		}

		protected override CsMotion Deserialize( Stream stream )
		{
			return Serializer.Deserialize<Motion_m2move>( stream );
		}
	}
}
