/*
 * Keeps timing metadata for cached image files in a dictionary keyed by string, each entry
 * recording its download time, expiry time and last access in UTC. Entries get an expiry of
 * download time plus a lifetime, and each access pushes that expiry forward from the access time.
 * Dictionary reads and writes are guarded by cacheLock, and the whole map can be packed and
 * unpacked to persist it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telvelio.shared;

namespace telvelio
{
	internal class FileImageCache: IPackable
	{
		public class ImageCacheItem: IPackable
		{
			public string Key;
			public DateTime DownloadDate;
			public DateTime ValidityDate;
			public DateTime LastAccess;

			/// <summary>
			/// UnPack reads these four fields back in this exact order, so both methods must change
			/// together.
			/// </summary>
			public void Pack (PackWriter writer)
			{
				writer.Write (Key);
				writer.Write (DownloadDate, PackWriter.DateTime);
				writer.Write (ValidityDate, PackWriter.DateTime);
				writer.Write (LastAccess, PackWriter.DateTime);
			}

			public void UnPack (PackReader reader)
			{
				Key = reader.ReadString ();
				DownloadDate = reader.ReadObject (PackReader.DateTime);
				ValidityDate = reader.ReadObject (PackReader.DateTime);
				LastAccess = reader.ReadObject (PackReader.DateTime);
			}
		}

		private Dictionary<string,ImageCacheItem> cacheItems = new Dictionary<string,ImageCacheItem> ();
		private Object cacheLock = new object ();

		public FileImageCache ()
		{
		}

		/// <summary>
		/// Overwrites any existing entry with the same key; a one-hour lifetime added at 10:00 UTC
		/// expires at 11:00.
		/// </summary>
		public void AddCacheItem (string key, TimeSpan lifeTime)
		{
			var item = new ImageCacheItem ();
			item.Key = key;
			item.DownloadDate = DateTime.UtcNow;
			item.ValidityDate = item.DownloadDate.Add (lifeTime);
			item.LastAccess = item.DownloadDate;
			lock (cacheLock) {
				cacheItems [key] = item;
			}
		}

		public ImageCacheItem GetCacheItem (string key)
		{
			ImageCacheItem item = null;
			lock (cacheLock) {
				cacheItems.TryGetValue (key, out item);
			}
			return item;
		}

		public void RemoveCacheItem (string key)
		{
			lock (cacheLock) {
				cacheItems.Remove (key);
			}
		}

		/// <summary>
		/// A null item is ignored; otherwise an item accessed at 10:30 with a one-hour lifetime now
		/// expires at 11:30.
		/// </summary>
		public void Accessed (ImageCacheItem item, TimeSpan lifeTime)
		{
			if (item != null) {	
				item.LastAccess = DateTime.UtcNow;
				item.ValidityDate = item.LastAccess.Add (lifeTime);
			}
		}

		public void Pack (PackWriter writer)
		{
			// Holds cacheLock, so no entry is added or removed while the list is written.
			lock (cacheLock) {
				writer.Write (cacheItems, PackWriter.String);
			}
		}

		public void UnPack (PackReader reader)
		{
			cacheItems = reader.ReadDict<string, ImageCacheItem> (PackReader.String, true);
		}

		/// <summary>
		/// Returns a new list built under the lock, so callers can iterate it while other threads
		/// change the cache.
		/// </summary>
		public List<ImageCacheItem> GetExpiredCacheItems ()
		{
			var res = new List<ImageCacheItem> ();
			var now = DateTime.UtcNow;
			lock (cacheLock) {
				foreach (var item in cacheItems) {
					if (item.Value.ValidityDate < now) {
						res.Add (item.Value);
					}
				}
			}
			return res;
		}

		public List<ImageCacheItem> GetAllCacheItems ()
		{
			lock (cacheLock) {
				return cacheItems.Values.ToList ();
			}
		}
	}
}
