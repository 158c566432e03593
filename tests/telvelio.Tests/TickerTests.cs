/*
 * Drives the app end to end against a real in-process server. The Tickers fixture starts the
 * server on a free address, points the resolver at it, registers a device and creates an author,
 * then seeds tickers, channels and messages over RPC before the app boots. Each test boots the app
 * with Boot, moves through it with Open and Tap, and checks what the phone screen shows. The
 * server side can also change under the running app, as when a ticker is deleted or replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;
using telvelio.system;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    /// <summary>
    /// A Server holding the tickers, channels and messages of one author, and the app booted past its welcome.
    /// </summary>
    sealed class Tickers : IDisposable
    {
        public readonly string Address = AppHost.FreeAddress();
        public readonly telvelio.server.Server Server = new telvelio.server.Server();
        /// <summary>
        /// Set once in the constructor; its user id and session sign every author request below.
        /// </summary>
        readonly RPCUserResult author;

        public Tickers()
        {
            Server.Start(Address);
            new SimpleResolver { ApiHost = Address, MediaHost = Address }.Activate();
            // User creation needs the device and session ids from the hello, so the hello must
            // come first; both calls block on their results.
            var hello = Post<RPCDeviceHelloResponse>(new RPCDeviceHelloRequest { Device = new RPCDeviceEx { OS = OS.ANDROID } }).Result;
            author = Post<RPCUserCreateResponse>(new RPCUserCreateRequest { Device = new RPCDevice { DeviceId = hello.DeviceId, SessionId = hello.SessionId }, User = new RPCUser { Name = "anna", Password = "secret1" } }).Result;
        }

        /// <summary>
        /// Runs the client's Post on a pool thread and waits for its result, so test code can call
        /// the server synchronously.
        /// </summary>
        public static T Post<T>(RPCRequest request) where T : IRPCResponse, new() => Task.Run(() => new Client(request, false, false, default).Post<T>()).Result;

        /// <summary>
        /// The identifier is the first word of the name in lower case, so "Harbour news" becomes
        /// "harbour" and "Oldharbour" becomes "oldharbour"; each channel name becomes one feed.
        /// </summary>
        public RPCTickerEx Ticker(string name, RPCTickerCategory category, params string[] channels) => Post<RPCTickerCreateResponse>(new RPCTickerCreateRequest
        {
            UserId = author.User.UserId, Session = author.Session,
            Ticker = new RPCTickerEx { Name = name, Identifier = name.Split(' ')[0].ToLower(), Category = category, Url = "https://example.org/", Imprint = "https://example.org/imprint", FeedsEx = channels.Select(c => new RPCFeedEx { Name = c }).ToList() },
        }).Result;

        /// <summary>
        /// Posts to the first feed of the ticker as returned on creation, and uses the title as the
        /// message text too.
        /// </summary>
        public void Message(RPCTickerEx ticker, string title, string url = null) => Post<RPCFeedPostMessageResponse>(new RPCFeedPostMessageRequest
        {
            UserId = author.User.UserId, Session = author.Session, TickerId = ticker.TickerId, FeedId = ticker.FeedsEx[0].FeedId, Title = title, Message = title, Url = url,
        });

        /// <summary>
        /// The device opens the details of each message of the ticker's first channel.
        /// </summary>
        public void View(RPCDevice device, RPCTickerEx ticker)
        {
            // Fetches the channel's messages as this device, then requests the trend details of
            // each with the app's region code.
            foreach (var message in Post<RPCTimeLineGetFeedMessagesResponse>(new RPCTimeLineGetFeedMessagesRequest { Device = device, FeedId = ticker.FeedsEx[0].FeedId }).Result.List)
                Post<RPCTrendResponse>(new RPCTrendDetailRequest { Device = device, MessageId = message.MessageId, CountryCode = App.RegionCode() });
        }

        public void Delete(RPCTickerEx ticker) => Post<RPCTickerDeleteResponse>(new RPCTickerDeleteRequest { UserId = author.User.UserId, Session = author.Session, TickerId = ticker.TickerId });

        public AppHost Boot()
        {
            var app = AppHost.Start(Address);
            // Either the Next button or the Welcome cell shows that the app has started; on
            // timeout the screen dump becomes the failure message.
            Assert.True(app.RunUntil(() => app.Find<View>("Next") != null || app.Find<Cell>("Welcome") != null, 30), app.Phone.Screen());
            // Next may be absent, so it is tapped only when present.
            if (app.Find<View>("Next") != null)
                app.Tap(app.Find<View>("Next"));
            return app;
        }

        /// <summary>
        /// Stops the server; the app returned by Boot is disposed by its caller.
        /// </summary>
        public void Dispose() => Server.Stop();
    }

    /// <summary>
    /// Tests in one xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("Resolver")]
    public class TickerTests
    {
        /// <summary>
        /// Opens the side menu, taps the entry, then waits until an element with the expected text
        /// appears.
        /// </summary>
        internal static void Open(AppHost app, string menu, string shown)
        {
            app.Phone.Menu();
            app.Tap(app.Find<View>(menu));
            Assert.True(app.RunUntil(() => app.Find<Element>(shown) != null), app.Phone.Screen());
        }

        internal static void Tap(AppHost app, string text, string shown)
        {
            // Matches by substring and takes the first item in screen order, so a text that is
            // also part of an earlier item selects that earlier item.
            app.Tap(app.Phone.Items().First(i => i.Text.Contains(text)).Element);
            Assert.True(app.RunUntil(() => app.Find<Element>(shown) != null), app.Phone.Screen());
        }

        [Fact]
        public void SubscribedChannelListsItsTickerByNameAndShowsItsMessagesAlone()
        {
            using (var tickers = new Tickers())
            {
                var harbour = tickers.Ticker("Harbour news", RPCTickerCategory.Travel, "Ferries", "Weather");
                tickers.Ticker("Alpine news", RPCTickerCategory.Travel, "Passes");
                tickers.Message(harbour, "Ferry delayed");
                using (var app = tickers.Boot())
                {
                    Open(app, "Explore", "Alpine news");
                    foreach (var name in new[] { "Harbour news", "Alpine news" })
                    {
                        Tap(app, name, "Show in timeline");
                        // The ticker page's only switch is its subscription, and it must read on
                        // before going back.
                        app.Phone.Toggle(app.Phone.Items().First(i => i.Element is Switch));
                        Assert.True(app.RunUntil(() => app.Find<Switch>("on") != null));
                        app.Phone.Back();
                    }
                    Open(app, "Subscribed tickers", "Harbour news");
                    // Each row shows the name, then two spaces and more text; the expected order
                    // is Alpine before Harbour.
                    Assert.Equal(new[] { "Alpine news", "Harbour news" }, app.Phone.Items().Select(i => i.Text.Split("  ")[0]));

                    Tap(app, "Harbour news", "Weather");
                    // Opening one channel shows only its messages, so the sibling channel is gone
                    // until Show ticker returns to the whole ticker.
                    Tap(app, "Ferries", "Ferry delayed");
                    Assert.Null(app.Find<View>("Weather"));
                    Tap(app, "Show ticker", "Weather");
                }
            }
        }

        [Fact]
        public void SwitchGoesBackWhenTheServerRefusesAndAdultTickersWaitForTheSetting()
        {
            using (var tickers = new Tickers())
            {
                var pier = tickers.Ticker("Pier news", RPCTickerCategory.Travel, "Boats");
                tickers.Ticker("Night owls", RPCTickerCategory.Adult, "Late");
                using (var app = tickers.Boot())
                {
                    Open(app, "Explore", "Pier news");
                    // While the adult setting is off, an adult ticker shows an adult-content
                    // notice instead of its channels.
                    Tap(app, "Night owls", "adult content");
                    app.Phone.Back();
                    Tap(app, "Pier news", "Show in timeline");
                    // Deleting the ticker on the server before the toggle makes the subscribe
                    // request fail.
                    tickers.Delete(pier);
                    var subscribe = app.Find<Switch>("off");
                    app.Phone.Toggle(app.Phone.Items().First(i => i.Element == subscribe));
                    // Waits until the busy indicator is gone, the switch is back off and no
                    // subscription was kept.
                    Assert.True(app.RunUntil(() => app.Find<View>("BoxView") == null && !subscribe.IsToggled && !TickerManager.HasSubscriptions));

                    // With the setting on, reopening the adult ticker lists its channel.
                    CoreInfo.Settings.ShowAdultContent = true;
                    app.Phone.Back();
                    Tap(app, "Night owls", "Late");
                }
            }
        }

        [Fact]
        public void ObsoleteTickerOpensItsReplacementAndTheHomepageOpens()
        {
            using (var tickers = new Tickers())
            {
                tickers.Ticker("Harbour news", RPCTickerCategory.Travel, "Ferries");
                tickers.Ticker("Oldharbour", RPCTickerCategory.Travel, "Archive");
                // Marks oldharbour as replaced by harbour on the server; both identifiers come
                // from Ticker above.
                Assert.True(tickers.Server.Replace("oldharbour", "harbour"));
                var shown = new List<string>();
                // Captures what the host shows, such as opened links, so the homepage tap can be
                // checked.
                Android.App.Host.Show = shown.Add;
                using (var app = tickers.Boot())
                {
                    Open(app, "Explore", "Oldharbour");
                    Tap(app, "Oldharbour", "Go to the new ticker");
                    Tap(app, "Go to the new ticker", "Ferries");
                    Tap(app, "Homepage", "Imprint");
                    Assert.Contains("open: https://example.org/", shown);
                }
                // Restores the host's console output for later tests.
                Android.App.Host.Show = Console.WriteLine;
            }
        }
    }
}
