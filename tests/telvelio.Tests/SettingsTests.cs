using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    [Collection("Resolver")]
    public class SettingsTests : IDisposable
    {
        readonly telvelio.server.Server server = new telvelio.server.Server();
        readonly List<string> shown = new List<string>();
        readonly Action<string> oldShow = Host.Show;
        AppHost app;

        /// <summary>
        /// Boots on the test's own thread (as its main thread) and opens the Tickers page.
        /// </summary>
        void Start()
        {
            var address = AppHost.FreeAddress();
            server.Start(address);
            app = AppHost.Start(address);
            Host.Show = shown.Add;
            app.FinishWelcome();
            app.Menu("Tickers");
            Assert.True(app.RunUntil(() => app.Find<View>("Settings") != null));
        }

        public void Dispose()
        {
            app?.Dispose();
            Host.Show = oldShow;
            server.Stop();
        }

        void Open(string text, Func<Page, bool> shows)
        {
            app.Tap(app.Find<View>(text));
            Assert.True(app.RunUntil(() => shows(app.Page) && app.Phone.Items().Count > 1));
        }

        /// <summary>
        /// The switch that follows the label with the text.
        /// </summary>
        void Toggle(string label)
        {
            var items = app.Phone.Items();
            app.Phone.Toggle(items.Skip(items.FindIndex(i => i.Text == label)).First(i => i.Element is Switch));
        }

        [Fact]
        public void DarkThemeTakesTheTextColourPickedAndKeepsIt()
        {
            Start();
            Open("Settings", p => p is SettingePage);
            Toggle("Dark theme");
            Open("Theme colours", p => p is ThemePage);
            Open("Text colour", p => p is ColorPickerPage);
            var red = app.Phone.Items().First(i => i.Element is Entry).Element;
            app.Type(red, "300");
            app.Type(red, "200");
            app.Tap(app.Find<Button>("Save"));

            Assert.True(Theme.DarkTheme);
            Assert.Equal(200 / 255.0, Theme.TextColor.R, 3);
            Assert.Equal(200 / 255.0, new ThemeSettings().TextColor.R, 3);
        }

        [Fact]
        public void TimelineAndContentOptionsAreSavedWhenLeaving()
        {
            Start();
            Open("Settings", p => p is SettingePage);
            Toggle("Write button in the timeline");
            Toggle("Show adult content");
            app.Tap(app.Find<View>("Clear browser cache"));
            app.Answer("Yes");
            app.Phone.Back();
            app.RunUntil(() => app.Page is TickersPage);

            Assert.True(CoreInfo.Settings.ShowAdultContent);
            Assert.Contains("\"TimelineShowSendMessage\":true", (string)Application.Current.Properties["SETTINGS"]);
        }

        [Fact]
        public void PickedNotificationSoundAndSwitchesAreKeptInTheAndroidSettings()
        {
            Start();
            Open("Settings", p => p is SettingePage);
            app.Tap(app.Find<View>("Notification sound"));
            app.Phone.File("chime.ogg");
            app.Phone.RunPending();
            Toggle("Vibrate");
            app.Phone.Back();
            app.RunUntil(() => app.Page is TickersPage);

            var settings = new AndroidSettings();
            settings.Load(app.Phone.Activity);
            Assert.EndsWith("/chime.ogg", settings.SoundUri);
            Assert.False(settings.Vibrate);
        }

        [Fact]
        public void AboutPageLinksOpenInTheBrowser()
        {
            Start();
            Open("About", p => p is AboutPage);
            app.Tap(app.Find<View>("Developer"));

            Assert.Contains("open: https://developer.example/", shown);
        }

        [Fact]
        public void RateOpensTheStoreListing()
        {
            Start();
            app.Tap(app.Find<View>("Rate the app"));

            Assert.Contains(shown, line => line.StartsWith("open: market://details?id="));
        }
    }
}
