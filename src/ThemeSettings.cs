/*
 * Keeps the theme, window size and fullscreen preferences in native settings under short keys,
 * with the field initializers serving as defaults whenever a key is absent. A colour doesn't fit
 * in a single value, so ColorSettingsConverter spreads each one over four numeric keys when
 * storing and rebuilds it when restoring.
 */
using Xamarin.Forms;

namespace telvelio
{
    class ThemeSettings : NativeSettings
    {
        public bool UseCustomTheme;

        public bool Fullscreen;

        /// <summary>
        /// Colour components are doubles between 0 and 1, so this default is roughly 0.941, 0.941
        /// and 0.863, with alpha 1.
        /// </summary>
        public Color TextColor = Color.FromRgb(240, 240, 220);
        public Color BackgroundColor = Color.Black;
        public Color BackgroundColorMarkAsRead = Color.Black;
        public Color NavigationColor = Color.Black;

        public int WindowWidth = 840;
        public int WindowHeight = 480;

        public ThemeSettings()
            : base("T")
        {

        }

        public class ColorSettingsConverter : INativeSettingsConverter<Color>
        {
            public static readonly ColorSettingsConverter Instance = new ColorSettingsConverter();

            /// <summary>
            /// A colour stored under "TC" becomes the keys "TC_r", "TC_g", "TC_b" and "TC_a".
            /// </summary>
            public void ConvertToSetting(INativeSettings settings, string name, Color color)
            {
                settings.SetValue(name+"_r", color.R);
                settings.SetValue(name+"_g", color.G);
                settings.SetValue(name+"_b", color.B);
                settings.SetValue(name+"_a", color.A);
            }

            /// <summary>
            /// Each channel falls back to the matching channel of the default on its own, so a
            /// colour that was only partly stored mixes saved and default channels.
            /// </summary>
            public Color ConvertFromSetting(INativeSettings settings, string name, Color defaultColor)
            {
                var r = settings.GetValue<double>(name+"_r", defaultColor.R);
                var g = settings.GetValue<double>(name+"_g", defaultColor.G);
                var b = settings.GetValue<double>(name+"_b", defaultColor.B);
                var a = settings.GetValue<double>(name+"_a", defaultColor.A);

                return new Color(r, g, b, a);
            }
        }

        /// <summary>
        /// The keys match those written by StoreSettings but are read in a different order, which
        /// is harmless because each lookup is by name.
        /// </summary>
        protected override void RestoreSettings()
        {
            UseCustomTheme = GetValue("CT", UseCustomTheme);

	        TextColor = GetValue("TC", TextColor, ColorSettingsConverter.Instance);
	        BackgroundColor = GetValue("BG", BackgroundColor, ColorSettingsConverter.Instance);
	        NavigationColor = GetValue("N", NavigationColor, ColorSettingsConverter.Instance);
	        BackgroundColorMarkAsRead = GetValue("BGR", BackgroundColorMarkAsRead, ColorSettingsConverter.Instance);

            WindowWidth = GetValue("WI", WindowWidth);
            WindowHeight = GetValue("HI", WindowHeight);

            Fullscreen = GetValue("FS", Fullscreen);
        }

        protected override void StoreSettings()
        {
            SetValue("CT", UseCustomTheme);

            SetValue("TC", TextColor, ColorSettingsConverter.Instance);
            SetValue("BG", BackgroundColor, ColorSettingsConverter.Instance);
	        SetValue("BGR", BackgroundColorMarkAsRead, ColorSettingsConverter.Instance);
	        SetValue("N", NavigationColor, ColorSettingsConverter.Instance);

            SetValue("WI", WindowWidth);
            SetValue("HI", WindowHeight);
            SetValue("FS", Fullscreen);
        }
    }
}
