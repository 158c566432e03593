using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(telvelio.ExtendedWebView), typeof(telvelio.Droid.ExtendedWebViewRenderer))]

namespace telvelio.Droid
{
	/// <summary>
	/// The platform's web view for ExtendedWebView: it loads no images when the browser settings say so,
	/// and drops the browser cache when the view asks for it.
	/// </summary>
	public class ExtendedWebViewRenderer : WebViewRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null)
				((ExtendedWebView)e.OldElement).ClearCacheRequested -= ClearCache;
			if (e.NewElement != null)
			{
				Control.Settings.LoadsImagesAutomatically = !CoreInfo.Settings.BrowserDisableImages;
				((ExtendedWebView)e.NewElement).ClearCacheRequested += ClearCache;
			}
		}

		void ClearCache(object sender, EventArgs e)
		{
			Control.ClearCache(true);
		}
	}
}
