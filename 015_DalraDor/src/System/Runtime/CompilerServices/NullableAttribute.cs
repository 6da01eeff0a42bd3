/*
 * An internal, non-inherited attribute in System.Runtime.CompilerServices. Both constructors fill
 * NullableFlags: a single byte is wrapped in a one-element array, and an array is stored by
 * reference as given.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
	internal sealed partial class NullableAttribute : Attribute
	{
		public NullableAttribute(byte a)
		{
			NullableFlags = new byte[] { a };
		}

		public NullableAttribute(byte[] a)
		{
			NullableFlags = a;
		}
	}
}
