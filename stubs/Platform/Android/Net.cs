// Stands in for Android.Net.Uri of Mono.Android.
using System;

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object, Android.Content.IParcelable
	{
		readonly string text;
		readonly System.Uri uri;

		Uri(string text)
		{
			this.text = text;
			System.Uri.TryCreate(text, UriKind.Absolute, out uri);
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

		/// <summary>
		/// Null when System.Uri rejects the text; Android parses any scheme.
		/// </summary>
		public string Scheme => uri?.Scheme;

		public string Path => uri == null ? null : (uri.IsFile ? uri.LocalPath : uri.AbsolutePath);

		public override string ToString() => text;
	}
}
