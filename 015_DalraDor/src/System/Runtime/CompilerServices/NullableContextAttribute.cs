/*
 * An internal, non-inherited attribute whose only constructor stores its single byte argument in
 * Flag.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
	internal sealed partial class NullableContextAttribute : Attribute
	{
		public NullableContextAttribute(byte a)
		{
			Flag = a;
		}
	}
}
