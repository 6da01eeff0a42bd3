/*
 * Singleton class that declares no members beyond its base class.
 */
using DalraDor.File;

namespace DalraDor
{
	public class ObjectManager : SingletonClass<ObjectManager>
	{
	}
}
