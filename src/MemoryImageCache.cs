/*
 * Keeps a shared, size-capped, in-memory cache of image data keyed by string, reached through the
 * single Instance. All dictionary access happens under one lock. Each add trims the cache
 * afterwards by evicting the least recently accessed entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace telvelio
{
	class MemoryImageCache
	{
		public class ImageCacheItem
		{
			public string Key;
			public object Data;
			public DateTime InsertDate;
			public DateTime LastAccess;
		}

		/// <summary>
		/// Eviction starts only once the count goes past this value.
		/// </summary>
		public static int MaxItems = 50;

		public static MemoryImageCache Instance { get; private set; }

		static MemoryImageCache()
		{
			Instance = new MemoryImageCache();
		}

		Dictionary<string, ImageCacheItem> cacheItems = new Dictionary<string, ImageCacheItem>();
		Object cacheLock = new Object();

		public MemoryImageCache()
		{
		}

		public void AddCacheItem(string key, object data)
		{
			DateTime now = DateTime.UtcNow;
			var item = new ImageCacheItem
			{
				Key = key,
				Data = data,
				InsertDate = now,
				LastAccess = now
			};
			lock (cacheLock)
			{
				cacheItems[key] = item;
			}
			ClearCache();
		}

		/// <summary>
		/// Does not refresh LastAccess, so callers pass the returned item to Accessed for eviction
		/// to see the use.
		/// </summary>
		public ImageCacheItem GetCacheItem(string key)
		{
			ImageCacheItem item = null;
			lock (cacheLock)
			{
				cacheItems.TryGetValue(key, out item);
			}
			return item;
		}

		public void RemoveCacheItem(string key)
		{
			lock (cacheLock)
			{
				cacheItems.Remove(key);
			}
		}

		public void Accessed(ImageCacheItem item)
		{
			if (item != null)
			{
				item.LastAccess = DateTime.UtcNow;
			}
		}

		public void ClearCache(bool fullWipe = false)
		{
			lock (cacheLock)
			{
				if (fullWipe)
				{
					cacheItems.Clear();
					return;
				}

				// Trims in batches. With 51 items the ten with the oldest LastAccess are removed,
				// leaving 41, and the next trim waits until the count exceeds 50 again.
				if (cacheItems.Count <= MaxItems)
				{
					return;
				}
				List<ImageCacheItem> items = cacheItems.Values.ToList();
				items.Sort((x, y) => x.LastAccess.CompareTo(y.LastAccess));
				for (int i = 0; i < 10; ++i)
				{
					if (i >= items.Count)
					{
						break;
					}
					ImageCacheItem item = items[i];
					cacheItems.Remove(item.Key);
				}
			}
		}
	}
}
