/*
 * Public contract for loading either HTML with a base URL or a URL.
 */
namespace telvelio
{
    public interface IWebViewDelegate
    {
        void LoadHtml(string html, string baseUrl);
        void LoadUrl(string url);
    }
}
