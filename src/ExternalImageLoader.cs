using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using telvelio.IO;
using telvelio.shared;

namespace telvelio
{
	/// <summary>
	/// Downloads images through the app's HttpClient and keeps each as a file in cache storage,
	/// listed in ExtendedUriImageSource's file cache.
	/// </summary>
	static class ExternalImageLoader
	{
		/// <summary>
		/// The image as a seekable stream: the cached file while it is valid, else downloaded and
		/// stored for lifeTime (default one day). cacheInMemory is the caller's own memory caching;
		/// the file is kept either way.
		/// </summary>
		public static async Task<Stream> GetImage (string url, bool cacheInMemory, TimeSpan lifeTime = default(TimeSpan))
		{
			if (lifeTime <= TimeSpan.Zero) {
				lifeTime = ExtendedUriImageSource.DefaultLifeTime;
			}
			var cache = ExtendedUriImageSource.FileCache;
			var file = await Storage.CacheStorage.GetFile (FileName (url));
			var item = cache.GetCacheItem (url);
			if (item != null && item.ValidityDate >= DateTime.UtcNow && await file.Exists ()) {
				cache.Accessed (item, lifeTime);
				using (var stream = await file.Read ()) {
					return new MemoryStream (stream.ToByteArray ());
				}
			}
			byte[] data;
			using (var client = App.NewClient ()) {
				data = await client.GetByteArrayAsync (url);
			}
			using (var stream = await file.Create ()) {
				await stream.WriteAsync (data, 0, data.Length);
			}
			cache.AddCacheItem (url, lifeTime);
			return new MemoryStream (data);
		}

		/// <summary>
		/// The cache storage file of a URL, named by its SHA-1.
		/// </summary>
		public static string FileName (string url)
		{
			using (var sha = SHA1.Create ()) {
				return "images/" + Convert.ToHexString (sha.ComputeHash (Encoding.UTF8.GetBytes (url))) + ".img";
			}
		}
	}
}
