/*
 * Singleton keyed by an int number over PreviewSaveDataCS2 entries; as written, Update and Erase
 * change nothing and Search returns null for every number.
 */
using System.Collections.Generic;

namespace DalraDor.Module.DalraDor2
{
	internal class SaveCache : SingletonClass<SaveCache>
	{
		Dictionary<int, PreviewSaveDataCS2> cacheMap = new Dictionary<int, PreviewSaveDataCS2>();

		public void Update(int no, PreviewSaveDataCS2 data)
		{
		}

		public PreviewSaveDataCS2 Search(int no)
		{
			return null;
		}

		public void Erase(int no)
		{
		}
	}
}
