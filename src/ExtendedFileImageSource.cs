using System.Threading.Tasks;
using Xamarin.Forms;

namespace telvelio
{
	/// <summary>
	/// An image whose source is a file on disk. Only returns something useful on the platforms.
	/// </summary>
	[TypeConverter (typeof(FileImageSourceConverter))]
	sealed class ExtendedFileImageSource : ImageSource
	{
		public static readonly BindableProperty FileProperty = BindableProperty.Create ("File",
			                                                       typeof(string),
			                                                       typeof(ExtendedFileImageSource),
			                                                       default(string));

		public bool CacheInMemory;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtendedFileImageSource"/> that references an image on disk.
		/// </summary>
		public ExtendedFileImageSource ()
		{
		}

		/// <summary>
		/// Gets or sets the path to the file that serves as the image source.
		/// </summary>
		/// <returns>The file.</returns>
		public string File {
			get { return (string)GetValue (FileProperty); }
			set { SetValue (FileProperty, value); }
		}

		/// <summary>
		/// Raising OnSourceChanged when File changes lets views showing this source reload it.
		/// </summary>
		protected override void OnPropertyChanged (string propertyName = null)
		{
			if (propertyName == FileProperty.PropertyName)
				OnSourceChanged ();

			base.OnPropertyChanged (propertyName);
		}

		public override Task<bool> Cancel ()
		{
			// Nothing is cancellable here, so this always reports false.
			return Task.FromResult (false);
		}

		/// <summary>
		/// Clears the shared memory cache for every instance.
		/// </summary>
		public static void ClearMemoryCache ()
		{
			memoryCache.ClearCache (false);
		}

		static MemoryImageCache memoryCache = MemoryImageCache.Instance;

		public void StoreInMemoryCache (object data)
		{
			// Only sources with CacheInMemory set store or read cached data; the memory cache is
			// keyed by file path.
			if (!CacheInMemory) {
				return;
			}
			memoryCache.AddCacheItem (File, data);
		}

		public T GetMemoryCache<T> () where T : class
		{
			if (!CacheInMemory) {
				return null;
			}
			var item = memoryCache.GetCacheItem (File);
			if (item != null) {
				memoryCache.Accessed (item);
				// A cached value of another type yields null rather than throwing.
				return item.Data as T;
			}
			return null;
		}
	}
}
