// Stands in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: bitmaps decoded, scaled and
// compressed by SkiaSharp; colours, rectangles and typefaces as plain values.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
	/// <summary>
	/// A decoded image held by SkiaSharp.
	/// </summary>
	public sealed class Bitmap : Java.Lang.Object
	{
		internal Bitmap(SKBitmap bitmap)
		{
			Native = bitmap;
		}

		internal SKBitmap Native { get; }

		public int Width => Native.Width;
		public int Height => Native.Height;

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var info = new SKImageInfo(dstWidth, dstHeight, src.Native.ColorType, src.Native.AlphaType);
			return new Bitmap(src.Native.Resize(info, filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest)));
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (SKData data = Native.Encode(format.Format, quality))
			{
				if (data == null)
					return false;
				data.SaveTo(stream);
				return true;
			}
		}

		public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.Run(() => Compress(format, quality, stream));

		/// <summary>
		/// Frees the SkiaSharp pixels at once; on Android, disposing only releases the managed
		/// peer, and the pixels stay until Recycle or collection.
		/// </summary>
		public override void Dispose() => Native.Dispose();

		/// <summary>
		/// Only Png and Jpeg exist here; Android also offers the WebP formats.
		/// </summary>
		public sealed class CompressFormat
		{
			CompressFormat(SKEncodedImageFormat format)
			{
				Format = format;
			}

			internal SKEncodedImageFormat Format { get; }

			public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
			public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
		}
	}

	/// <summary>
	/// Decodes images; null when the data is no image, as on Android.
	/// </summary>
	public static class BitmapFactory
	{
		static Bitmap Wrap(SKBitmap bitmap) => bitmap == null ? null : new Bitmap(bitmap);

		/// <summary>
		/// An offset or length outside the array throws ArgumentOutOfRangeException here, where
		/// Android throws ArrayIndexOutOfBoundsException.
		/// </summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Wrap(SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)));

		public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? Wrap(SKBitmap.Decode(pathName)) : null;

		public static Bitmap DecodeStream(Stream stream) => Wrap(SKBitmap.Decode(stream));

		public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length) => Task.Run(() => DecodeByteArray(data, offset, length));

		public static Task<Bitmap> DecodeFileAsync(string pathName) => Task.Run(() => DecodeFile(pathName));

		public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.Run(() => DecodeStream(stream));
	}

	public struct Color
	{
		public Color(int argb)
		{
			Argb = argb;
		}

		public int Argb { get; }

		public static implicit operator int(Color color) => color.Argb;

		public static Color Transparent => new Color(0);
	}

	public sealed class Rect : Java.Lang.Object
	{
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	/// <summary>
	/// A font by family or font file, and its style.
	/// </summary>
	public sealed class Typeface : Java.Lang.Object
	{
		Typeface(string family, TypefaceStyle style)
		{
			Family = family;
			Style = style;
		}

		public string Family { get; }
		public TypefaceStyle Style { get; }

		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

		public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName ?? Default.Family, style);

		public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface((family ?? Default).Family, style);

		/// <summary>
		/// The font file of that name in the app's assets; throws when there is none, as Android does.
		/// </summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
		{
			string file = Android.Content.Res.AssetManager.PathOf(path);
			if (!File.Exists(file))
				throw new Java.Lang.RuntimeException("Font asset not found " + path);
			return new Typeface(file, TypefaceStyle.Normal);
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }
	}
}
