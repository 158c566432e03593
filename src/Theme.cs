/*
 * Holds the app's colour palette as mutable static fields whose initial values are the dark-theme
 * ones. ThemeManager overwrites the text, ticker-name, message-title, background, mark-as-read and
 * navigation colours when the theme changes, while the other colours stay fixed.
 */
using Xamarin.Forms;

namespace telvelio
{
	static class Theme
	{
	    public static bool DarkTheme = true;

		public static Color BaseColor = Color.FromRgb (55, 110, 110);
        public static Color BaseColorDark = Color.FromRgb(40, 80, 80);

        /// <summary>
        /// Computed once at type initialization from BaseColor with its alpha scaled to 0.3, so
        /// later changes to BaseColor do not reach it.
        /// </summary>
        public static Color RulerColor = Theme.BaseColor.MultiplyAlpha(.3);

        public static Color SocialColor = Color.FromRgb (200, 200, 200);

        public static Color TrendBorderColor = Color.FromRgb (140, 174, 174);
        public static Color TrendBackgroundColor = Color.FromRgb (217, 228, 228);

        public static Color SectionColor = Color.FromRgb (165, 167, 157);

        public static Color ArrowColor = Color.FromRgb (200, 200, 200);

        public static Color DefaultNavigationColor = Color.FromRgb (248, 248, 248);

	    public static Color TickerNameColor = Color.FromRgb(220, 220, 220);
	    public static Color MessageTitleColor = Color.FromRgb(220, 220, 220);
        public static Color TextColor = Color.FromRgb(230, 230, 230);
	    public static Color BackgroundColor = Color.Black;
	    public static Color BackgroundColorMarkAsRead = Color.Black;
        public static Color NavigationColor = Color.FromRgb(20, 50, 50);

		public static Color CloudSyncColor = Color.FromRgb (70, 160, 160);

	    /// <summary>
	    /// Maps the three text-related enum values to their current fields; every other value falls
	    /// back to BaseColor.
	    /// </summary>
	    public static Color GetThemeColor(ThemeColor color)
        {
            switch (color)
            {
                case ThemeColor.TextColor:
                    return TextColor;
                case ThemeColor.TickerNameColor:
                    return TickerNameColor;
                case ThemeColor.MessageTitleColor:
                    return MessageTitleColor;
                default:
                    return BaseColor;
            }
        }
	}
}
