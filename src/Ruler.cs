using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// A thin separator line, by default a hairline in the ruler colour.
    /// </summary>
    class Ruler : BoxView
    {
        public Ruler() : this(.5, Theme.RulerColor)
        {
        }

        public Ruler(double height, Color color)
        {
            HeightRequest = height;
            Color = color;
        }
    }
}
