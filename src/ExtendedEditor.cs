using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// Editor drawn by ExtendedEditorRenderer.
    /// </summary>
    class ExtendedEditor : Editor
    {
    }
}
