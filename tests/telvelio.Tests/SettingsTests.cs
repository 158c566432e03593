/*
 * Checks what the settings pages change: theme colours, timeline row options, outward links,
 * notification sound, vibration and LED, grouped notifications, and browser image loading and
 * cache clearing. A fake Tickers server stands in for the real one. Host.Show is replaced with a
 * list (shown), so the lines the app prints for opened links, notifications and cache clearing can
 * be asserted, and Dispose restores the previous delegate. Start must run first. StartSubscribed
 * builds on it. Notification posts through the fake server and waits for the printed line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using telvelio.shared.RPC;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    [Collection("Resolver")]
    public class SettingsTests : IDisposable
    {
        readonly Tickers tickers = new Tickers();
        readonly List<string> shown = new List<string>();
        /// <summary>
        /// Captured when the class is constructed, before Start replaces it, so Dispose can put the
        /// original delegate back.
        /// </summary>
        readonly Action<string> oldShow = Host.Show;
        AppHost app;

        /// <summary>
        /// Boots on the test's own thread (as its main thread) and opens the Tickers page.
        /// </summary>
        void Start()
        {
            // Set before the app starts and cleared again in Dispose.
            Environment.SetEnvironmentVariable("TELVELIO_API", tickers.Address);
            app = AppHost.Start(tickers.Address);
            // Swapped after the app is up but before the welcome page finishes, so every line
            // printed from then on lands in shown.
            Host.Show = shown.Add;
            app.FinishWelcome();
            app.Menu("Tickers");
            Assert.True(app.RunUntil(() => app.Find<View>("Settings") != null));
        }

        public void Dispose()
        {
            // The null check covers a test that failed before Start assigned app.
            app?.Dispose();
            Host.Show = oldShow;
            tickers.Dispose();
            Environment.SetEnvironmentVariable("TELVELIO_API", null);
        }

        /// <summary>
        /// Starts with another user's ticker "Harbour news", whose channel the app shows in its timeline with
        /// notifications on (through Explore and the ticker's page), and opens the Tickers page.
        /// </summary>
        RPCTickerEx StartSubscribed()
        {
            var harbour = tickers.Ticker("Harbour news", RPCTickerCategory.Travel, "Ferries");
            Start();
            TickerTests.Open(app, "Explore", "Harbour news");
            TickerTests.Tap(app, "Harbour news", "Show in timeline");
            app.Toggle("Show in timeline");
            // Waits for a switch reading "on" and for the last switch on screen to lose its
            // "disabled" text, which means the notifications switch can now be used.
            Assert.True(app.RunUntil(() => app.Find<Switch>("on") != null && !app.Phone.Items().Last(i => i.Element is Switch).Text.Contains("disabled")));
            app.Toggle("Notifications");
            // Push must be enabled and the app's stored info for the ticker must carry the
            // notification flag for its first channel.
            Assert.True(app.RunUntil(() => App.PushEnabled && TickerManager.GetTickerInfo(harbour.TickerId, 0).HasFeedNotification(harbour.FeedsEx[0].FeedId)));
            TickerTests.Open(app, "Tickers", "Settings");
            return harbour;
        }

        /// <summary>
        /// The notification the message posted to the ticker gives, as printed.
        /// </summary>
        string Notification(RPCTickerEx ticker, string message)
        {
            tickers.Message(ticker, message);
            // If the wait times out, the failure message lists every line printed so far.
            Assert.True(app.RunUntil(() => shown.Any(l => l.Contains(message))), string.Join("\n", shown));
            // Takes the latest matching line, so an earlier print containing the same text doesn't
            // win.
            return shown.Last(l => l.Contains(message));
        }

        void Open(string text, Func<Page, bool> shows)
        {
            app.Tap(app.Find<View>(text));
            // More than one item on the phone shows that the new page has actually rendered, not
            // just become the current page.
            Assert.True(app.RunUntil(() => shows(app.Page) && app.Phone.Items().Count > 1));
        }

        [Fact]
        public void DarkThemeTakesTheTextColourPickedAndKeepsIt()
        {
            Start();
            Open("Settings", p => p is SettingePage);
            app.Toggle("Dark theme");
            Open("Theme colours", p => p is ThemePage);
            Open("Text colour", p => p is ColorPickerPage);
            var red = app.Phone.Items().First(i => i.Element is Entry).Element;
            // 300 is typed first and 200 replaces it. The assertions expect 200, so R ends up 200
            // / 255 ≈ 0.784.
            app.Type(red, "300");
            app.Type(red, "200");
            app.Tap(app.Find<Button>("Save"));

            Assert.True(Theme.DarkTheme);
            Assert.Equal(200 / 255.0, Theme.TextColor.R, 3);
            // A fresh ThemeSettings reads the stored value, showing the colour outlasts the live
            // Theme.
            Assert.Equal(200 / 255.0, new ThemeSettings().TextColor.R, 3);
        }

        [Fact]
        public void HideImagesAndMarkAsReadChangeTheTimelineRows()
        {
            Start();
            // Text of the first timeline row, where the attribution appears when images are shown.
            Func<string> welcome = () => app.Phone.Items().First(i => i.Kind == "row").Text;
            // Opens Settings from the Tickers page, toggles each named option, then goes back to
            // the timeline.
            void Switch(params string[] options)
            {
                app.Menu("Tickers");
                Assert.True(app.RunUntil(() => app.Find<View>("Settings") != null));
                Open("Settings", p => p is SettingePage);
                foreach (string option in options)
                    app.Toggle(option);
                app.Phone.Back();
                app.Menu("Timeline");
            }

            // With both options on, the attribution and picture rows disappear and the
            // mark-as-read icon appears.
            Switch("Hide images", "Mark as read button");
            Assert.DoesNotContain("CC BY", welcome());
            Assert.DoesNotContain(app.Phone.Items(), i => i.Text == "(picture)");
            Assert.NotNull(app.Find<View>("icon e911"));

            // Toggling both again restores the rows and removes the icon.
            Switch("Hide images", "Mark as read button");
            Assert.Contains("CC BY", welcome());
            Assert.Contains(app.Phone.Items(), i => i.Text == "(picture)");
            Assert.Null(app.Find<View>("icon e911"));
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

            // Only the store link prefix is checked, not the id that follows it.
            Assert.Contains(shown, line => line.StartsWith("open: market://details?id="));
        }

        [Fact]
        public void NotificationsCarryTheChosenSoundVibrationAndLight()
        {
            var harbour = StartSubscribed();
            // Before any change, the notification carries the system default sound, vibration and
            // the default light colour.
            Assert.EndsWith("(sound content://settings/system/notification_sound, vibration, light #FF376E6E)", Notification(harbour, "Ferry on time"));

            Open("Settings", p => p is SettingePage);
            app.Tap(app.Find<View>("Notification sound"));
            app.Phone.File("chime.ogg");
            app.Toggle("Vibrate");
            Open("LED colour", p => p is ColorPickerPage);
            // The three entries are taken in screen order as red, green and blue.
            var rgb = app.Phone.Items().Where(i => i.Element is Entry).Select(i => i.Element).ToList();
            app.Type(rgb[0], "255");
            app.Type(rgb[1], "0");
            app.Type(rgb[2], "0");
            app.Tap(app.Find<Button>("Save"));
            app.Phone.Back();
            Assert.True(app.RunUntil(() => app.Page is TickersPage));

            // The picked file now appears as a file URL and vibration is off. The light 255, 0, 0
            // prints as #FFFF0000: alpha FF, then FF, 00, 00.
            Assert.Matches("Ferry late \\(sound file:///.*/chime.ogg, no vibration, light #FFFF0000\\)$", Notification(harbour, "Ferry late"));
        }

        [Fact]
        public void SwipedAwayGroupCountsFromOneAgain()
        {
            var harbour = StartSubscribed();
            Notification(harbour, "Ferry on time");
            // The second message is merged into the first's notification under the same id and
            // shows a count instead of the text.
            Assert.StartsWith("notification 333: 2 new messages", Notification(harbour, "Ferry late"));

            ((NotificationManager)app.Phone.Activity.GetSystemService(Android.Content.Context.NotificationService)).Dismiss(333);
            Assert.StartsWith("notification 333: Harbour news: Ferry cancelled", Notification(harbour, "Ferry cancelled"));
        }

        [Fact]
        public void BrowserLoadsNoImagesWhenSetAndItsCacheIsClearedOnYes()
        {
            var harbour = StartSubscribed();
            // The message carries a link, which the timeline row opens in the browser page.
            tickers.Message(harbour, "Timetable", "https://example.org/ferry");
            // Refreshes the timeline, taps the message's link and returns the browser page's
            // single item text, which states whether images load.
            string Browser()
            {
                app.Menu("Timeline");
                app.Phone.Refresh();
                Assert.True(app.RunUntil(() => app.Find<View>("Timetable") != null));
                app.Phone.Tap(app.Phone.Items().First(i => i.Kind == "tap" && i.Text.Contains("Timetable")));
                Assert.True(app.RunUntil(() => app.Page is BrowserPage));
                var web = app.Phone.Items().Single().Text;
                app.Phone.Back();
                return web;
            }
            Assert.Equal("https://example.org/ferry (loads images)", Browser());

            TickerTests.Open(app, "Tickers", "Settings");
            Open("Settings", p => p is SettingePage);
            app.Toggle("Don't load images");
            app.Tap(app.Find<View>("Clear browser cache"));
            // Answering No must leave the cache alone, so nothing is printed.
            app.Answer("No");
            Assert.DoesNotContain("browser cache cleared", shown);
            app.Tap(app.Find<View>("Clear browser cache"));
            app.Answer("Yes");
            Assert.Contains("browser cache cleared", shown);
            app.Phone.Back();

            Assert.Equal("https://example.org/ferry (loads no images)", Browser());
        }
    }
}
