/*
 * Pools reusable objects. AllocObject takes the most recently freed object, or creates one, and
 * marks it in use. ReleaseObject moves an in-use object back to the free list and returns false
 * when it is not in use, as on a second release.
 */
using System.Collections.Generic;


namespace DalraDor
{
	public class ObjectManagerBase<T> where T : class, new()
	{
		protected LinkedList<T> UsedObjects = new LinkedList<T>();
		protected LinkedList<T> FreeObjects = new LinkedList<T>();

		/// <summary>
		/// 汎用オブジェクトの登録
		/// </summary>
		/// <returns></returns>
		public T AllocObject()
		{
			T obj = default(T);

			if (FreeObjects.Count > 0)
			{
				obj = FreeObjects.First.Value;
				FreeObjects.RemoveFirst();
			}
			else
			{
				obj = new T();
			}

			UsedObjects.AddFirst(obj);
			return obj;
		}

		/// <summary>
		/// 汎用オブジェクトの解放
		/// </summary>
		/// <param name="obj">登録済みオブジェクト</param>
		/// <returns>解放に成功したらtrue</returns>
		public bool ReleaseObject(T obj)
		{
			var node = UsedObjects.Find(obj);
			if (null == node) return false;

			UsedObjects.Remove(node);
			FreeObjects.AddFirst(obj);

			return true;
		}
	}
}
