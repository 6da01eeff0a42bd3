/*
 * A three-state enum with values 0, 1 and 2: Off, On and Control.
 */
namespace DalraDor.Module.DalraDor2
{
	public enum KeySkipStatus
	{
		Off,
		On,
		Control,
	}
}
