using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// Image whose ExtendedFileImageSource and ExtendedUriImageSource sources are loaded by the
    /// app's own handlers.
    /// </summary>
    class ExtendedImage : Image
    {
    }
}
