// Stands in for Android.Webkit.WebView of Mono.Android: a web view whose settings say whether it loads images, and
// whose cache clearing is shown through the Launcher; nothing is fetched or drawn.
using Android.App;
using Android.Content;

namespace Android.Webkit
{
	public class WebView : Android.Views.View
	{
		public WebView(Context context) : base(context)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();

		/// <summary>
		/// Drops the app's web cache, which all its web views share (the app always asks for the files on disk too).
		/// </summary>
		public void ClearCache(bool includeDiskFiles)
		{
			Host.Show("browser cache cleared");
		}
	}

	public class WebSettings
	{
		public bool LoadsImagesAutomatically { get; set; } = true;
	}
}
