/*
 * Applies light or dark colours onto Theme, persists the choice through ThemeSettings and
 * announces each change through PubSub. Init must run first, because every other path reads or
 * writes Settings. The UseCustomTheme setting is the stored form of Theme.DarkTheme, and each
 * update keeps the two equal.
 */
using System;
using System.Threading.Tasks;

namespace telvelio
{
    static class ThemeManager
    {
        public static ThemeSettings Settings { get; private set; }

        public static void Init()
        {
            Settings = new ThemeSettings();

            UpdateTheme(Settings.UseCustomTheme);
        }

        /// <summary>
        /// Light mode uses fixed colours, while dark mode copies the user's stored colours. The
        /// single stored TextColor feeds ticker names, message titles and body text alike.
        /// </summary>
        static void UpdateTheme(bool useDarkTheme)
        {
            if (!useDarkTheme)
            {
                Theme.DarkTheme = false;
                Settings.UseCustomTheme = false;

                Theme.TickerNameColor = Xamarin.Forms.Color.FromRgb(101, 104, 86);
                Theme.MessageTitleColor = Xamarin.Forms.Color.FromRgb(76, 76, 76);
                Theme.TextColor = Xamarin.Forms.Color.FromRgb(46, 46, 46);
                Theme.BackgroundColor = Xamarin.Forms.Color.FromRgb(255, 255, 255);
                Theme.NavigationColor = Xamarin.Forms.Color.FromRgb(248, 248, 248);
                Theme.BackgroundColorMarkAsRead = Xamarin.Forms.Color.FromRgb(235, 235, 235);
            }
            else
            {
                Theme.DarkTheme = true;
                Settings.UseCustomTheme = true;

                Theme.TickerNameColor = Settings.TextColor;
                Theme.MessageTitleColor = Settings.TextColor;
                Theme.TextColor = Settings.TextColor;
                Theme.BackgroundColor = Settings.BackgroundColor;
                Theme.BackgroundColorMarkAsRead = Settings.BackgroundColorMarkAsRead;
                Theme.NavigationColor = Settings.NavigationColor;
            }
        }

        public static async Task SwitchTheme()
        {
            // Toggles the current mode, then ThemeUpdated saves the flag that UpdateTheme just
            // wrote into Settings.
            UpdateTheme(!Theme.DarkTheme);
            await ThemeUpdated(true);
        }

        public static async Task SwitchTheme(bool useDarkTheme)
        {
            UpdateTheme(useDarkTheme);
            await ThemeUpdated(true);
        }

        public static async Task ThemeUpdated(bool saveChanges)
        {
            if (saveChanges)
            {
                ThemeManager.Settings.SaveSettings();
            }

            // Reapplies the current mode so that colour edits made directly on Settings reach
            // Theme before subscribers receive the event.
            UpdateTheme(Theme.DarkTheme);

	        await PubSub.PublishAsync<ThemeChangedEvent>(new ThemeChangedEvent());
        }
    }
}
