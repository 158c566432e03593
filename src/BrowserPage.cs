using System;
using Xamarin.Forms;

namespace telvelio
{
	/// <summary>
	/// The in-app browser: one web view over the whole page, showing the given address.
	/// </summary>
	internal class BrowserPage : BaseContentPage
	{
		public BrowserPage(Uri uri) : base("BrowserPage")
		{
			Title = uri.Host;
			var webView = new ExtendedWebView { Source = new UrlWebViewSource { Url = uri.ToString() } };
			Absolute.Children.Add(webView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			done = true;
		}
	}
}
