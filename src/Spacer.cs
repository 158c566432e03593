using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// Empty vertical space of a fixed height.
    /// </summary>
    class Spacer : BoxView
    {
        public Spacer(double height)
        {
            HeightRequest = height;
            Color = Color.Transparent;
        }
    }
}
