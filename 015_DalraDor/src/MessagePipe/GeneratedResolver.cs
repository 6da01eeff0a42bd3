using DalraDor.MessagePackShare;
using MessagePack.Formatters;
using System;

namespace MessagePack.Resolvers
{
	/// <summary>
	/// Formatters for the [MessagePackObject] types of MessagePackShare, in place of the
	/// MessagePack generator's output. Other types return null so StandardResolver after it in
	/// StaticCompositeResolver handles them. Private setters (ParamObject.Sender) are written too.
	/// </summary>
	public class GeneratedResolver : IFormatterResolver
	{
		public static readonly IFormatterResolver Instance = new GeneratedResolver();

		GeneratedResolver()
		{
		}

		public IMessagePackFormatter<T> GetFormatter<T>()
		{
			return FormatterCache<T>.Formatter;
		}

		static class FormatterCache<T>
		{
			public static readonly IMessagePackFormatter<T> Formatter = IsGenerated( typeof( T ) ) ? DynamicObjectResolverAllowPrivate.Instance.GetFormatter<T>() : null;
		}

		static bool IsGenerated( Type type )
		{
			return type == typeof( HostAddress ) || type == typeof( ParamObject ) || type == typeof( MessageObject ) || type == typeof( TextMessage )
				|| type == typeof( VariableBase<int> ) || type == typeof( VariableBase<string> );
		}
	}
}
