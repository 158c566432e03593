using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// Entry drawn by ExtendedEntryRenderer.
    /// </summary>
    class ExtendedEntry : Entry
    {
    }
}
