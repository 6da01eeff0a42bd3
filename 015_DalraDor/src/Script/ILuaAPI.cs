/*
 * A contract whose single member is a Dispose method.
 */
namespace DalraDor.Script
{
	public interface ILuaAPI
	{
		void Dispose();
	}
}
