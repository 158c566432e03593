// Stands in for the extension classes of Xamarin.Forms.Platform.Android that the app calls (ColorExtensions,
// FontExtensions, FormattedStringExtensions, ResourceManager) and the IImageSourceHandler interface.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color self)
		{
			if (self.IsDefault)
				return global::Android.Graphics.Color.Transparent;
			int Part(double v) => (int)Math.Round(Math.Clamp(v, 0, 1) * 255);
			return new global::Android.Graphics.Color((Part(self.A) << 24) | (Part(self.R) << 16) | (Part(self.G) << 8) | Part(self.B));
		}
	}

	public static class FontExtensions
	{
		public static Typeface ToTypeface(this Font self)
		{
			TypefaceStyle style = TypefaceStyle.Normal;
			if (self.FontAttributes.HasFlag(FontAttributes.Bold))
				style |= TypefaceStyle.Bold;
			if (self.FontAttributes.HasFlag(FontAttributes.Italic))
				style |= TypefaceStyle.Italic;
			return Typeface.Create(self.FontFamily, style);
		}
	}

	public static class FormattedStringExtensions
	{
		/// <summary>
		/// The spans' text as one string; nothing is drawn, so the spans' styles are not kept.
		/// </summary>
		public static SpannableString ToAttributed(this FormattedString formattedString, Font defaultFont, Color defaultForegroundColor, TextView textView)
		{
			if (formattedString == null)
				return null;
			return new SpannableString(string.Concat(formattedString.Spans.Select(s => s.Text)));
		}
	}

	/// <summary>
	/// Drawables of the app by name.
	/// </summary>
	public static class ResourceManager
	{
		public static int GetDrawableByName(string name) => Resources.IdOf("Drawable", Path.GetFileNameWithoutExtension(name));

		public static Task<Bitmap> GetBitmapAsync(this Resources resource, string name)
		{
			string file = Resources.DrawableFile(Path.GetFileNameWithoutExtension(name));
			return file == null ? Task.FromResult<Bitmap>(null) : BitmapFactory.DecodeFileAsync(file);
		}
	}

	public interface IImageSourceHandler : IRegisterable
	{
		Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken));
	}
}
