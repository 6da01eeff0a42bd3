/*
 * A contract for an event that exposes a cancel flag that can be read and written.
 */
namespace DalraDor.Script
{
	public interface ILuaEvent
	{
		bool cancel { get; set; }
	}
}
