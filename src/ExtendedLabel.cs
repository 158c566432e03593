using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// A label that takes its text colour from the theme on a theme change, when ThemeColor is set.
    /// </summary>
    class ExtendedLabel : Label, IThemeable
    {
        public ThemeColor ThemeColor = ThemeColor.None;

        public void ThemeChanged()
        {
            if (ThemeColor != ThemeColor.None)
            {
                TextColor = Theme.GetThemeColor(ThemeColor);
            }
        }
    }
}
