/*
 * Kind of object a status set describes, stored in CommonVisualStatusSet.
 */
namespace DalraDor.Status
{
	public enum StatusType
	{
		Graphic,
		Plane,
		Unknown,
	}
}
