/*
 * Caches images by lowercased file name, with the total size capped. Rank orders the keys from
 * oldest to most recently added or re-added. When a new image would push the total past the cap,
 * entries are disposed from the front of Rank until it fits.
 */
using System.Collections.Generic;

namespace DalraDor
{
	internal class ImageCacheManager : SingletonClass<ImageCacheManager>
	{
		/// <summary>
		/// Total size limit, counted in the same units as AtxImageBase.DataSize.
		/// </summary>
		const int dataSizeMax = 256 * 1024 * 1024;
		int dataSizeCurrent = 0;

		List<string> Rank = new List<string>();
		Dictionary<string, CacheData> Cache = new Dictionary<string, CacheData>();

		private class CacheData
		{
			public AtxImageBase Atx;
			public int dataSize;
		}

		/// <summary>
		/// キャッシュをクリアする
		/// </summary>
		public void Clear()
		{
			Rank.Clear();
			foreach (var pair in Cache)
			{
				var data = pair.Value;
				if (null != data.Atx) data.Atx.Dispose();
			}
			Cache.Clear();
			dataSizeCurrent = 0;
		}

		/// <summary>
		/// キャッシュを追加する
		/// </summary>
		/// <param name="filename">キー</param>
		/// <param name="atx">AtxImageBase</param>
		public void Add(string filename, AtxImageBase atx)
		{
			int dataSize = atx.DataSize;
			// Empty images, and any single image as large as the whole limit, are not cached.
			if (dataSize <= 0) return;
			if (dataSize >= dataSizeMax) return;

			filename = filename.ToLower();
			// Adding a known name keeps the stored image and only moves its key to the newest end
			// of Rank.
			if (IsExist(filename))
			{
				MoveCacheTop(filename);
				return;
			}

			var data = new CacheData();
			data.Atx = atx;
			data.dataSize = dataSize;

			// Example: with 250 MiB used, a 10 MiB image evicts entries from the front until 10
			// MiB more fits. If eviction fails, the image is not added.
			while((dataSizeCurrent + dataSize) > dataSizeMax)
			{
				if (!EraseBottomCache()) return;
			}

			Rank.Add(filename);
			Cache.Add(filename, data);
			dataSizeCurrent += dataSize;
		}

		/// <summary>
		/// 指定キーのキャッシュを取り出す
		/// </summary>
		/// <param name="filename">キー</param>
		/// <returns>AtxImageBase</returns>
		public AtxImageBase Get(string filename)
		{
			// Keys are lowercased as in Add, so lookups ignore case, and a hit leaves the eviction
			// order unchanged.
			filename = filename.ToLower();
			if (Cache.ContainsKey(filename))
			{
				return Cache[filename].Atx;
			}
			return null;
		}

		/// <summary>
		/// キャッシュに指定ファイルが含まれているか調べる
		/// </summary>
		/// <param name="filename">キー</param>
		/// <returns>含まれていたらTrue</returns>
		private bool IsExist(string filename)
		{
			foreach (string key in Rank)
			{
				if (key == filename) return true;
			}
			return false;
		}

		/// <summary>
		/// キャッシュを指定キーだけ上位にもってくる
		/// </summary>
		/// <param name="filename">キー</param>
		private void MoveCacheTop(string filename)
		{
			for (int i = 0; i < Rank.Count; i++)
			{
				if (filename == Rank[i])
				{
					Rank.RemoveAt(i);
					Rank.Add(filename);
					return;
				}
			}
		}

		/// <summary>
		/// 1番下位のキャッシュを開放する
		/// </summary>
		/// <returns></returns>
		private bool EraseBottomCache()
		{
			if (Rank.Count == 0) return false;
			// A Rank key with no cache entry is dropped and eviction reports failure, which ends
			// Add's loop without adding.
			if (!Cache.ContainsKey(Rank[0]))
			{
				Rank.RemoveAt(0);
				return false;
			}

			var key = Rank[0];
			var data = Cache[key];
			if (null != data.Atx)
			{
				data.Atx.Dispose();
			}

			dataSizeCurrent -= data.dataSize;
			Cache.Remove(key);
			Rank.RemoveAt(0);

			return true;
		}
	}
}
