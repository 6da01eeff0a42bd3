/*
 * An immutable MessagePack struct that carries text at key 0 and an untyped tag at key 1.
 */
using MessagePack;

namespace DalraDor.MessagePackShare
{
	/// <summary>
	/// テキストを担当
	/// </summary>
	[MessagePackObject]
	public readonly struct TextMessage
	{
		[Key( 0 )] public readonly string Text;
		[Key(1)] public readonly object Tag;

		public TextMessage( string text, object tag )
		{
			Text = text;
			Tag = tag;
		}
	}
}
