/*
 * Carries a command message in MessagePack with Sender, Command, Param, Hash, a raw byte tag and
 * its type string at keys 0 to 5. The object Tag is ignored by the serializer, so it only lives in
 * process.
 */
using MessagePack;

namespace DalraDor.MessagePackShare
{
	[MessagePackObject]
	public class ParamObject
	{
		[Key( 0 )] public string Sender { get; private set; }

		[Key( 1 )] public string Command { get; set; }
		[Key( 2 )] public string Param { get; set; }

		[Key(3)] public int Hash { get; set; }

		[Key( 4 )] public byte[] tag { get; set; }
		[Key( 5 )] public string tagType { get; set; }

		[IgnoreMember]
		public object Tag { get; set; }

		public ParamObject()
		{
		}

		public ParamObject( string sender )
		{
			SetSender( sender );
		}

		public void SetSender( string sender )
		{
			Sender = sender;
		}

		public void ResetHash()
		{
			// Makes a new random hash, and SetHash(ParamObject) copies another message's value so
			// the two match.
			Hash = System.Guid.NewGuid().GetHashCode();
		}

		public void SetHash( ParamObject p )
		{
			Hash = p.Hash;
		}

		public void SetHash( int hash )
		{
			Hash = hash;
		}

		public ParamObject Clone()
		{
			// This is a shallow copy, so the clone shares the byte array and the Tag object with
			// the original.
			var obj = new ParamObject
			{
				Sender = this.Sender,
				Command = this.Command,
				Param = this.Param,
				Hash = this.Hash,
				tag = this.tag,
				tagType = this.tagType,
				Tag = this.Tag
			};

			return obj;
		}
	}
}
