/*
 * Drives the app against an in-process server to check push registration, the push status page,
 * channel notifications in the notification tray and do-not-disturb. The constructor starts the
 * server on a free address and points the app at it through the TELVELIO_API environment variable,
 * and Dispose undoes both after disposing the app. While the app runs, requests are posted
 * directly as a second client. Every wait goes through RunUntil, which pumps the app on the test
 * thread until a condition holds. StartRegistered has to run before anything touches app, and
 * SubscribedChannel sets the writer and the ticker and feed ids that Send and Notify use.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using telvelio.shared.RPC;
using telvelio.system;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    /// <summary>
    /// The shared collection name makes xUnit run these classes one at a time instead of in
    /// parallel, as they share static state such as App, CoreInfo and the TELVELIO_API variable.
    /// </summary>
    [Collection("Resolver")]
    public class PushTests : IDisposable
    {
        readonly telvelio.server.Server server = new telvelio.server.Server();
        readonly string host = AppHost.FreeAddress();
        AppHost app;
        RPCUserResult writer;
        /// <summary>
        /// Set only by SubscribedChannel, so Notify and Send rely on it having run first.
        /// </summary>
        long tickerId, feedId;

        public PushTests()
        {
            server.Start(host);
            Environment.SetEnvironmentVariable("TELVELIO_API", host);
        }

        public void Dispose()
        {
            // The app is disposed first, then the server is stopped, and last the variable is
            // cleared so the next class starts without it.
            app.Dispose();
            server.Stop();
            Environment.SetEnvironmentVariable("TELVELIO_API", null);
        }

        /// <summary>
        /// Returns false on timeout instead of throwing, so most callers wrap it in Assert.True,
        /// while a test that expects nothing to happen asserts false.
        /// </summary>
        bool RunUntil(Func<bool> condition, double seconds = 15) => app.RunUntil(condition, seconds);

        /// <summary>
        /// Waits by pumping the app instead of blocking, so the task can finish on the app's loop;
        /// task.Result is only read once the task has completed, and a timeout fails the assertion
        /// first.
        /// </summary>
        T Run<T>(Task<T> task)
        {
            Assert.True(RunUntil(() => task.IsCompleted));
            return task.Result;
        }

        /// <summary>
        /// Sends the request as a standalone Client outside the app's own session and waits for it
        /// through the pumped Run.
        /// </summary>
        T Post<T>(RPCRequest request) where T : IRPCResponse, new() => Run(new Client(request, false, false, default).Post<T>());

        NotificationManager Tray => (NotificationManager)app.Phone.Activity.GetSystemService(Context.NotificationService);

        /// <summary>
        /// Starts the app; Next on the welcome page registers it for push.
        /// </summary>
        void StartRegistered()
        {
            app = AppHost.Start(host);
            app.FinishWelcome();
            Assert.True(RunUntil(() => App.PushEnabled));
        }

        /// <summary>
        /// Another user's ticker with one channel, which the app subscribes to on its page with notifications on:
        /// the Notify switch is usable only once the channel is subscribed.
        /// </summary>
        void SubscribedChannel()
        {
            // The hello reply gives the device id and session that user creation needs.
            var hello = Post<RPCDeviceHelloResponse>(new RPCDeviceHelloRequest { Device = new RPCDeviceEx { OS = OS.ANDROID } }).Result;
            writer = Post<RPCUserCreateResponse>(new RPCUserCreateRequest { Device = new RPCDevice { DeviceId = hello.DeviceId, SessionId = hello.SessionId }, User = new RPCUser { Name = "anna", Password = "secret1", Email = "anna@example.org" } }).Result;
            var ticker = Post<RPCTickerCreateResponse>(new RPCTickerCreateRequest { UserId = writer.User.UserId, Session = writer.Session, Ticker = new RPCTickerEx { Name = "Harbour", Identifier = "harbour", FeedsEx = new System.Collections.Generic.List<RPCFeedEx> { new RPCFeedEx { Name = "Ships" } } } }).Result;
            tickerId = ticker.TickerId;
            feedId = ticker.FeedsEx[0].FeedId;
            // Switches come back in screen order: index 0 subscribes to the channel, index 1 is
            // its Notify switch.
            var switches = OpenTicker();
            // Checking this first shows that the subscribe toggle is what enables Notify in the
            // wait below.
            Assert.False(switches[1].IsEnabled);
            app.Toggle(switches[0]);
            Assert.True(RunUntil(() => switches[1].IsEnabled));
            Notify(switches[1], true);
        }

        /// <summary>
        /// The ticker's page, opened from Explore: its channel's subscribe and Notify switches.
        /// </summary>
        Switch[] OpenTicker()
        {
            TickerTests.Open(app, "Explore", "Harbour");
            TickerTests.Tap(app, "Harbour", "Ships");
            Assert.True(RunUntil(() => app.Page is TickerPage && app.Find<Switch>("") != null), app.Phone.Screen());
            return app.Phone.Items().Select(i => i.Element).OfType<Switch>().ToArray();
        }

        void Notify(Switch notify, bool on)
        {
            app.Toggle(notify);
            // Done means the app's stored ticker info (second argument 0) reports the feed's
            // notification flag as equal to on.
            Assert.True(RunUntil(() => TickerManager.GetTickerInfo(tickerId, 0).HasFeedNotification(feedId) == on));
        }

        void Send(string text)
        {
            Assert.False(Post<RPCFeedPostMessageResponse>(new RPCFeedPostMessageRequest { UserId = writer.User.UserId, Session = writer.Session, TickerId = tickerId, FeedId = feedId, Message = text }).HasError());
        }

        [Fact]
        public void PushStatusGetsTheTestPushAndForceRenewGivesANewToken()
        {
            StartRegistered();
            TickerTests.Open(app, "Tickers", "Settings");
            TickerTests.Tap(app, "Settings", "Check push notifications");
            TickerTests.Tap(app, "Check push notifications", "Renew push registration");
            Assert.True(RunUntil(() => app.Dialog?.Contains("Push notifications work on this device.") == true));
            app.Answer("OK");

            // Another page over it and back: the checks that renewing runs again still get the test push.
            app.Menu("Explore");
            Assert.True(RunUntil(() => app.Page is ExplorePage));
            app.Phone.Back();
            Assert.True(RunUntil(() => app.Page is PushStatusPage));
            // The old token is kept so the wait below can tell that renewing produced a different
            // one.
            var old = CoreInfo.GetDeviceEx().PushId;
            app.Tap(app.Find<View>("Renew push registration"));
            app.Answer("Yes");
            Assert.True(RunUntil(() => CoreInfo.GetDeviceEx().PushId != old && App.PushEnabled));
            // Allows 30 seconds, because after renewal the test push has to arrive on the new
            // registration.
            Assert.True(RunUntil(() => app.Dialog?.Contains("Push notifications work on this device.") == true, 30), app.Phone.Screen());
        }

        [Fact]
        public void ChannelMessageIsShownAndOpensUntilNotificationsAreOff()
        {
            StartRegistered();
            SubscribedChannel();
            Send("Ferry leaves at noon");
            Assert.True(RunUntil(() => Tray.Active.Count == 1));
            var shown = Tray.Active.Single();
            // The title is the ticker name and the text is the message body, so "Harbour" and the
            // sent text join into the expected line.
            Assert.Equal("Harbour: Ferry leaves at noon", shown.Value.Title + ": " + shown.Value.Text);

            // Opening the notification sets LaunchPushInfo to the channel and clears the tray. The
            // app then consumes LaunchPushInfo and resets it to null once the timeline with the
            // message is shown.
            Tray.Open(shown.Key);
            Assert.Equal(feedId, App.LaunchPushInfo.FeedId);
            Assert.Empty(Tray.Active);
            Assert.True(RunUntil(() => App.LaunchPushInfo == null && app.Page is TimeLinePage && app.Find<ViewCell>("Ferry leaves at noon") != null));

            Notify(OpenTicker()[1], false);
            Send("Ferry is late");
            // Here a false from RunUntil is the pass: no notification may appear within 2.5
            // seconds once Notify is off.
            Assert.False(RunUntil(() => Tray.Active.Count > 0, 2.5));
        }

        [Fact]
        public void DoNotDisturbIsAskedOfTheServerAndShown()
        {
            app = AppHost.Start(host);
            app.FinishWelcome();
            TickerTests.Open(app, "Tickers", "Do not disturb");
            // The page's only switch is matched by empty text.
            app.Toggle(app.Find<Switch>(""));
            Assert.True(RunUntil(() => app.Dialog?.Contains("Notifications are paused for about 8 h.") == true));
            Assert.True(CoreInfo.Settings.DoNotDisturb > 0);
        }
    }
}
