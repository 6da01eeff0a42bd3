/*
 * Pairs a name at key 0 with an untyped tag at key 1, and both are set only by the constructor.
 */
using MessagePack;

namespace DalraDor.MessagePackShare
{
	[MessagePackObject]
	public class MessageObject
	{
		[Key(0)] public string Name { get; private set; }
		[Key(1)] public object Tag { get; private set; }


		public MessageObject( string name, object tag )
		{
			Name = name;
			Tag = tag;
		}
	}
}
