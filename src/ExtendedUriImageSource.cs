using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using telvelio.IO;
using telvelio.shared;

namespace telvelio
{
	/// <summary>
	/// An image downloaded from a URI through ExternalImageLoader, kept as a file for LifeTime and,
	/// with CacheInMemory, in the shared memory cache.
	/// </summary>
	sealed class ExtendedUriImageSource : ImageSource
	{
		public static readonly BindableProperty UriProperty = BindableProperty.Create ("Uri",
			                                                      typeof(Uri),
			                                                      typeof(ExtendedUriImageSource),
			                                                      default(Uri));

		public static readonly TimeSpan DefaultLifeTime = TimeSpan.FromDays (1);

		public bool CacheInMemory;

		/// <summary>
		/// How long the downloaded file stays valid; each use restarts it.
		/// </summary>
		public TimeSpan LifeTime = DefaultLifeTime;

		/// <summary>
		/// Called on the main thread once the image bytes are loaded.
		/// </summary>
		public Action LoadingDone;

		public ExtendedUriImageSource ()
		{
		}

		public Uri Uri {
			get { return (Uri)GetValue (UriProperty); }
			set { SetValue (UriProperty, value); }
		}

		protected override void OnPropertyChanged (string propertyName = null)
		{
			if (propertyName == UriProperty.PropertyName)
				OnSourceChanged ();

			base.OnPropertyChanged (propertyName);
		}

		public override Task<bool> Cancel ()
		{
			return Task.FromResult (false);
		}

		/// <summary>
		/// The image bytes, from the memory cache or through the loader.
		/// </summary>
		public async Task<byte[]> GetImageStream ()
		{
			var data = GetMemoryCache<byte[]> ();
			if (data != null) {
				return data;
			}
			using (var stream = await ExternalImageLoader.GetImage (Uri.OriginalString, CacheInMemory, LifeTime)) {
				data = stream.ToByteArray ();
			}
			StoreInMemoryCache (data);
			return data;
		}

		static PackableFile<FileImageCache> fileCache;

		internal static FileImageCache FileCache {
			get { return fileCache.Item; }
		}

		/// <summary>
		/// Loads the file cache list from cache storage and deletes the expired files.
		/// </summary>
		public static void Init ()
		{
			fileCache = new PackableFile<FileImageCache> ("imagecache.bin", 1, Storage.CacheStorage);
			fileCache.Load ();
			foreach (var item in FileCache.GetExpiredCacheItems ()) {
				try {
					Storage.CacheStorage.GetFile (ExternalImageLoader.FileName (item.Key)).Result.Delete ().Wait ();
				} catch {
				}
				FileCache.RemoveCacheItem (item.Key);
			}
		}

		public static void SaveFileCache ()
		{
			fileCache.Save ();
		}

		static MemoryImageCache memoryCache = MemoryImageCache.Instance;

		/// <summary>
		/// Takes the loaded bytes: tells LoadingDone, and keeps them keyed by URI when CacheInMemory is set.
		/// </summary>
		public void StoreInMemoryCache (object data)
		{
			if (LoadingDone != null) {
				Device.BeginInvokeOnMainThread (LoadingDone);
			}
			if (!CacheInMemory) {
				return;
			}
			memoryCache.AddCacheItem (Uri.OriginalString, data);
		}

		public T GetMemoryCache<T> () where T : class
		{
			if (!CacheInMemory) {
				return null;
			}
			var item = memoryCache.GetCacheItem (Uri.OriginalString);
			if (item != null) {
				memoryCache.Accessed (item);
				return item.Data as T;
			}
			return null;
		}
	}
}
