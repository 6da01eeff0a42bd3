/*
 * An empty internal sealed attribute with no members, so it carries no data.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
