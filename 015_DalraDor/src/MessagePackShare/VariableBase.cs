/*
 * Stores values of type T both by index in a list and by string name, at keys 0 and 1. The Union
 * attributes register the int and string forms under tags 0 and 1.
 */
using MessagePack;
using System.Collections.Generic;

namespace DalraDor.MessagePackShare
{
	/// <summary>
	/// T = int or string で利用されている変数
	/// </summary>
	[MessagePackObject]
	[Union( 0, typeof( VariableBase<int> ) )]
	[Union( 1, typeof( VariableBase<string> ) )]
	public class VariableBase<T>
	{
		[Key(0)] public List<T> MemoryValues { get; set; }
		[Key(1)] public Dictionary<string,T> StringValues { get; set; }

		/// <summary>
		/// Starts both collections empty rather than null.
		/// </summary>
		public VariableBase()
		{
			MemoryValues = new List<T>();
			StringValues = new Dictionary<string, T>();
		}
	}
}
