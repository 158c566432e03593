/*
 * Android image handler for extended URI image sources. It returns the source's cached bytes if
 * present. Otherwise it fetches a stream through ExternalImageLoader, passing the caching flag and
 * lifetime, copies it into a byte array stored on the source and decodes that to a bitmap. Any
 * failure, or a source of another type, yields null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace telvelio
{
	public sealed class ExtendedImageLoaderSourceHandler : IImageSourceHandler
	{
		public async Task<Bitmap> LoadImageAsync (ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
		{
			ExtendedUriImageSource uriImageSource = imagesource as ExtendedUriImageSource;
			if (uriImageSource != null)
			{
				byte[] memoryData = uriImageSource.GetMemoryCache<byte[]>();
				if (memoryData != null)
				{
					return await BitmapFactory.DecodeByteArrayAsync(memoryData, 0, memoryData.Length);
				}
				try
				{
					using (var stream = await ExternalImageLoader.GetImage(uriImageSource.Uri.OriginalString, uriImageSource.CacheInMemory, uriImageSource.LifeTime).ConfigureAwait(false))
					{
						memoryData = new byte[stream.Length];
						await stream.ReadAsync(memoryData, 0, (int)stream.Length).ConfigureAwait(false);
						stream.Dispose();
						uriImageSource.StoreInMemoryCache(memoryData);
						return await BitmapFactory.DecodeByteArrayAsync(memoryData, 0, memoryData.Length).ConfigureAwait(false);
					}
				}
				catch { }
			}
			return null;
		}
	}
}
