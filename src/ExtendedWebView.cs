using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// A web view that can have the platform drop its cache; the platform view handles
    /// ClearCacheRequested.
    /// </summary>
    class ExtendedWebView : WebView
    {
        public event EventHandler ClearCacheRequested;

        public Task ClearCache()
        {
            ClearCacheRequested?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }
    }
}
