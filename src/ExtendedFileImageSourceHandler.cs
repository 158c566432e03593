/*
 * Android image handler for extended file image sources. It decodes from the source's in-memory
 * byte cache when one is held. With CacheInMemory set, it reads the file, or renders the named
 * drawable resource to PNG, then stores the bytes on the source and decodes them. Otherwise, or if
 * reading fails, it decodes straight from the file path or the app resources. Sources of other
 * types yield null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.IO;

namespace telvelio
{
	public sealed class ExtendedFileImageSourceHandler : IImageSourceHandler
	{
		public async Task<Bitmap> LoadImageAsync (ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
		{
			ExtendedFileImageSource fileImageSource = imagesource as ExtendedFileImageSource;
			if (fileImageSource != null)
			{
				string file = fileImageSource.File;
				byte[] memoryData = fileImageSource.GetMemoryCache<byte[]>();
				if (memoryData != null)
				{
					return await BitmapFactory.DecodeByteArrayAsync(memoryData, 0, memoryData.Length);
				}
				if (fileImageSource.CacheInMemory)
				{
					Stream stream = null;
					if (System.IO.File.Exists(file))
					{
						stream = System.IO.File.OpenRead(file);
					}
					else
					{
						Bitmap bitmap = null;
						// Lollipop and later use the theme-aware GetDrawable overload.
						if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
						{
							bitmap = (context.Resources.GetDrawable(ResourceManager.GetDrawableByName(file), context.Theme) as Android.Graphics.Drawables.BitmapDrawable).Bitmap;
						}
						else
						{
							bitmap = (context.Resources.GetDrawable(ResourceManager.GetDrawableByName(file)) as Android.Graphics.Drawables.BitmapDrawable).Bitmap;
						}
						stream = new MemoryStream();
						// Compressing at quality 100 into a memory stream and rewinding to 0 lets
						// the shared read below handle resource data the same way as file data.
						await bitmap.CompressAsync(Bitmap.CompressFormat.Png, 100, stream);
						stream.Position = 0;
					}
					try
					{
						memoryData = new byte[stream.Length];
						await stream.ReadAsync(memoryData, 0, (int)stream.Length).ConfigureAwait(false);
						stream.Dispose();
						fileImageSource.StoreInMemoryCache(memoryData);
						return await BitmapFactory.DecodeByteArrayAsync(memoryData, 0, memoryData.Length);
					}
					catch { }
				}
				return await ((System.IO.File.Exists(file)) ? BitmapFactory.DecodeFileAsync(file) : context.Resources.GetBitmapAsync(file)).ConfigureAwait(false);
			}
			return null;
		}
	}
}
