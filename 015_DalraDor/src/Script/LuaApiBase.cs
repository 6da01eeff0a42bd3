/*
 * Base class for Lua-facing API objects that keeps the owning LuaInstance in Parent and gives a
 * no-op Dispose for subclasses to override.
 */
using DalraDor;
using MoonSharp.Interpreter;

namespace DalraDor.Script
{
	#region LuaApiBase
	[MoonSharpUserData]
	public class LuaApiBase : ILuaAPI
	{
		protected LuaInstance Parent;

		public LuaApiBase( LuaInstance parent )
		{
			Parent = parent;
		}

		public virtual void Dispose()
		{
		}
		/// <summary>
		/// Both helpers report whether the DynValue holds a string or a function, passing it out
		/// through the out parameter and null otherwise.
		/// </summary>
		protected bool IsString( DynValue value, string msg, out string str )
		{
			str = value.String;
			if( str != null ) {
				return true;
			}
			return false;
		}

		protected bool IsClosure( DynValue value, string msg, out Closure closure )
		{
			closure = value.Function;
			if( closure != null ) {
				return true;
			}
			return false;
		}
	}
	#endregion
}
