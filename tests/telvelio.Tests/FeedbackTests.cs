/*
 * TwoPartyTest gives each test its own Server, the app booted past the welcome page, a new account
 * and a ticker with one feed, plus helpers that post requests directly as other devices.
 * FeedbackTests drive the feedback screens: sending from this device, a member replying and
 * deleting, a reply arriving as an announcement, and an announcement not being fetched twice.
 * Steps must run inside OnMainThread, because App, Alice and Ticker are set only there and the
 * server stops when it returns.
 */
using System;
using System.Linq;
using System.Threading;
using telvelio.shared.RPC;
using telvelio.system;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    /// <summary>
    /// The app booted past the welcome page against its own Server, and the other people's devices, which speak to the
    /// Server through the app's Client.
    /// </summary>
    public abstract class TwoPartyTest
    {
        private protected AppHost App;
        private protected RPCUserResult Alice;
        /// <summary>
        /// Set by OnMainThread and Begin for the running test.
        /// </summary>
        private protected RPCTickerEx Ticker;

        /// <summary>
        /// Runs a test's steps in an app booted for it against a Server of its own, past the welcome page.
        /// </summary>
        private protected void OnMainThread(Action test)
        {
            var server = new telvelio.server.Server();
            var address = AppHost.FreeAddress();
            server.Start(address);
            try
            {
                // The app is disposed at the end of the using block, before the server stops in
                // finally.
                using (App = AppHost.Start(address))
                {
                    App.FinishWelcome();
                    Begin();
                    test();
                }
            }
            finally
            {
                server.Stop();
            }
        }

        void Begin()
        {
            // The first eight hex digits of a new GUID make the name unique, so accounts from
            // earlier tests never clash.
            Alice = Account("alice" + Guid.NewGuid().ToString("N").Substring(0, 8), Hello());
            Ticker = Post<RPCTickerCreateResponse>(new RPCTickerCreateRequest { UserId = Alice.User.UserId, Session = Alice.Session, Ticker = new RPCTickerEx { Name = "Harbour news", Identifier = "h" + Alice.User.Name } }).Result;
            // Ticker is replaced by the result of creating the feed, so Ticker.Feeds[0] names the
            // new feed.
            Ticker = Post<RPCFeedCreateResponse>(new RPCFeedCreateRequest { UserId = Alice.User.UserId, Session = Alice.Session, TickerId = Ticker.TickerId, Feed = new RPCFeedEx { Name = "Ships" } }).Result;
        }

        /// <summary>
        /// Blocks until the response arrives, with a new Client for every request.
        /// </summary>
        private protected static T Post<T>(RPCRequest request) where T : IRPCResponse, new() => new Client(request, false, false, default).Post<T>().GetAwaiter().GetResult();

        private protected static RPCDevice Hello()
        {
            var hello = Post<RPCDeviceHelloResponse>(new RPCDeviceHelloRequest { Device = new RPCDeviceEx { OS = OS.ANDROID } }).Result;
            // Only the new device's id and session are kept for later requests.
            return new RPCDevice { DeviceId = hello.DeviceId, SessionId = hello.SessionId };
        }

        private protected static RPCUserResult Someone(RPCDevice device) => Account("bob" + Guid.NewGuid().ToString("N").Substring(0, 8), device);

        /// <summary>
        /// Every account gets the password secret1, which LogIn types.
        /// </summary>
        private protected static RPCUserResult Account(string name, RPCDevice device) => Post<RPCUserCreateResponse>(new RPCUserCreateRequest { Device = device, User = new RPCUser { Name = name, Password = "secret1" } }).Result;

        /// <summary>
        /// Logs in as that user on the login page, which leaves the app on the profile page with cloud sync on.
        /// </summary>
        private protected void LogIn(RPCUserResult user)
        {
            TickerTests.Open(App, "Tickers", "Log in");
            // Opens the login page and waits until its Password field shows.
            TickerTests.Tap(App, "Log in", "Password");
            App.Type(App.Find<Entry>("User name"), user.User.Name);
            App.Type(App.Find<Entry>("Password"), "secret1");
            App.Tap(App.Find<Button>("Log in"));
            // Waits for the cloud sync dialog, with the screen dump as the failure message.
            Assert.True(App.RunUntil(() => App.Dialog != null && App.Dialog.Contains("Cloud sync is now enabled.")), App.Phone.Screen());
            App.Answer("OK");
        }

        /// <summary>
        /// Opens the ticker's page from Explore.
        /// </summary>
        private protected void OpenTicker()
        {
            TickerTests.Open(App, "Explore", "Harbour news");
            TickerTests.Tap(App, "Harbour news", "Feedback");
        }

        /// <summary>
        /// Polls until an element with that text is found, naming the text if it never appears.
        /// </summary>
        private protected void Shows(string text) => Assert.True(App.RunUntil(() => App.Find<Element>(text) != null), text + " not shown");

        /// <summary>
        /// Posts feedback on the test's ticker as the given device and user, returning its id for
        /// Reply.
        /// </summary>
        private protected long Feedback(RPCDevice device, RPCUserResult user, string text) => Post<RPCFeedbackCreateResponse>(new RPCFeedbackCreateRequest { Device = device, UserId = user.User.UserId, Session = user.Session, TickerId = Ticker.TickerId, Name = user.User.Name, Message = text }).Result.FeedbackId;

        /// <summary>
        /// Replies as Alice, who created the ticker, from a fresh device.
        /// </summary>
        private protected void Reply(long feedbackId, string text) => Post<RPCFeedbackReplyResponse>(new RPCFeedbackReplyRequest { Device = Hello(), UserId = Alice.User.UserId, Session = Alice.Session, TickerId = Ticker.TickerId, FeedbackId = feedbackId, Reply = text });
    }

    [Collection("Resolver")]
    public class FeedbackTests : TwoPartyTest
    {
        [Fact]
        public void FeedbackSentFromThisDeviceAppearsAndItsDeviceDeletesIt()
        {
            OnMainThread(() =>
            {
                // A user other than the ticker's owner is logged in, so no Reply is offered later.
                LogIn(Someone(Hello()));
                OpenTicker();
                TickerTests.Tap(App, "Feedback", "No feedback yet.");
                App.Phone.Toolbar(1);
                Shows("Your name");
                // Send stays disabled until text has been typed.
                Assert.False(App.Find<Button>("Send").IsEnabled);

                App.Type(App.Find<Entry>("anonymous"), "Bob");
                App.Type(App.Find<Editor>(""), "More ships please");
                App.Tap(App.Find<Button>("Send"));
                Assert.True(App.RunUntil(() => App.Dialog != null));
                App.Answer("OK");
                Assert.True(App.RunUntil(() => App.Page is FeedbackPage));
                // The first two items are the sender's name and the message.
                Assert.Equal(new[] { "Bob", "More ships please" }, App.Phone.Items().Take(2).Select(i => i.Text));
                Assert.Null(App.Find<Element>("No feedback yet."));

                Assert.Null(App.Find<View>("Reply"));
                App.Tap(App.Find<View>("Delete"));
                App.Answer("Yes");
                Assert.True(App.RunUntil(() => App.Find<Element>("More ships please") == null));
            });
        }

        [Fact]
        public void MemberRepliesAndDeletes()
        {
            OnMainThread(() =>
            {
                // Sent from another device by another user, so the feedback is there before the
                // app opens the ticker.
                Feedback(Hello(), Someone(Hello()), "More ships please");
                LogIn(Alice);
                OpenTicker();
                TickerTests.Tap(App, "Feedback", "More ships please");

                App.Tap(App.Find<View>("Reply"));
                Shows("Your reply");
                App.Type(App.Find<Editor>(""), "Next week");
                App.Tap(App.Find<Button>("Send"));
                Assert.True(App.RunUntil(() => App.Page is FeedbackPage && App.Find<Element>("Next week") != null));

                App.Tap(App.Find<View>("Delete"));
                App.Answer("Yes");
                Assert.True(App.RunUntil(() => App.Find<Element>("More ships please") == null));
                // The server's feedback list for the ticker must be empty after the delete.
                Assert.Empty(Post<RPCFeedbackListResponse>(new RPCFeedbackListRequest { Device = Hello(), TickerId = Ticker.TickerId }).List);
            });
        }

        [Fact]
        public void ReplyReachesTheAuthorAsAnAnnouncementThatOpensTheTicker()
        {
            OnMainThread(() =>
            {
                // The author's account is created with the app's own device and then logged in
                // here.
                var bob = Someone(CoreInfo.GetDevice());
                LogIn(bob);
                Reply(Feedback(Hello(), bob, "More ships please"), "Next week");

                TickerTests.Tap(App, "Announcements", "Feedback reply");
                App.Tap(App.Find<View>("Show ticker"));
                Assert.True(App.RunUntil(() => App.Page is TickerPage && App.Find<Element>("Harbour news") != null));
            });
        }

        [Fact]
        public void AnAnnouncementSeenOnceIsNotAskedForAgain()
        {
            OnMainThread(() =>
            {
                var bob = Someone(CoreInfo.GetDevice());
                LogIn(bob);
                // The latest announcement id is taken before the reply, so the wait below sees it
                // grow.
                var seen = AnnouncementManager.LatestAnnoucementId;
                Reply(Feedback(Hello(), bob, "More ships please"), "Next week");

                App.Menu("Subscribed tickers");
                // Opening a page lets the app fetch the reply's announcement; a query from that id
                // must then return nothing.
                Assert.True(App.RunUntil(() => AnnouncementManager.LatestAnnoucementId > seen), App.Phone.Screen());
                Assert.Empty(Post<RPCAnnouncementsResponse>(new RPCAnnouncementsQueryRequest { Device = CoreInfo.GetDevice(), UserId = bob.User.UserId, Session = bob.Session, LocalAnnouncementId = AnnouncementManager.LatestAnnoucementId }).Announcements);
            });
        }
    }
}
