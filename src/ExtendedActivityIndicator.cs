using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// Activity indicator drawn by ExtendedActivityIndicatorRenderer.
    /// </summary>
    class ExtendedActivityIndicator : ActivityIndicator
    {
    }
}
