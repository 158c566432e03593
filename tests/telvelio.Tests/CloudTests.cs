/*
 * Tests cloud sync between the app and a second device of the same account, on top of the server,
 * account and ticker that TwoPartyTest prepares. The second device is made by a hello request and
 * enabled for sync under a fixed name, and the server's cloud data and device list are read back
 * by posting requests directly. Every test runs its steps inside OnMainThread, so the app and the
 * account exist before they start.
 */
using System.Linq;
using telvelio.shared.RPC;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    [Collection("Resolver")]
    public class CloudTests : TwoPartyTest
    {
        /// <summary>
        /// The first feed of the ticker that Begin created with exactly one feed.
        /// </summary>
        long FeedId => Ticker.Feeds[0].FeedId;

        /// <summary>
        /// Alice's other device, synced.
        /// </summary>
        RPCDevice OtherDevice()
        {
            var device = Hello();
            // Enabling sync under the name "Old phone" puts this device on the account's list,
            // which the device list test looks for.
            Post<RPCBoolResponse>(new RPCCloudEnableRequest { Device = device, UserId = Alice.User.UserId, Session = Alice.Session, DeviceName = "Old phone" });
            return device;
        }

        /// <summary>
        /// Reads the account's cloud data from a fresh device, using the account's session.
        /// </summary>
        RPCCloudData CloudData() => Post<RPCCloudDataResponse>(new RPCCloudDataRequest { Device = Hello(), UserId = Alice.User.UserId, Session = Alice.Session }).Result;

        [Fact]
        public void EnablingSyncSendsTheLocalSubscriptions()
        {
            OnMainThread(() =>
            {
                OpenTicker();
                // The subscription made before login is recorded only locally, so the cloud list
                // is still empty.
                App.Toggle(App.Find<Switch>(""));
                Assert.True(App.RunUntil(() => TickerManager.GetAllSubscriptions().ContainsKey(Ticker.TickerId)));
                Assert.Empty(CloudData().SubscriptionList);

                LogIn(Alice);
                // After login the local subscription has been sent, so the cloud holds exactly
                // that feed.
                Assert.Equal(FeedId, Assert.Single(CloudData().SubscriptionList).FeedId);
            });
        }

        [Fact]
        public void SyncedDevicesAreListedRenamedAndRemoved()
        {
            OnMainThread(() =>
            {
                LogIn(Alice);
                OtherDevice();
                TickerTests.Tap(App, "Synced devices", "Old phone");

                App.Tap(App.Find<View>("Old phone"));
                Shows("Added on");
                App.Tap(App.Find<Button>("Remove device"));
                App.Answer("Yes");
                // After removal the list must hold a single device.
                Assert.True(App.RunUntil(() => App.Page is CloudDeviceListPage && App.Phone.Items().Count == 1));

                App.Tap(App.Phone.Items()[0].Element);
                Shows("Name");
                App.Type(App.Find<Entry>(""), "Tablet");
                App.Tap(App.Find<Button>("Save"));
                // Polls the server's device list until its only entry carries the new name.
                Assert.True(App.RunUntil(() => Post<RPCCloudDeviceListResponse>(new RPCCloudDeviceListRequest { Device = Hello(), UserId = Alice.User.UserId, Session = Alice.Session }).List.Single().Name == "Tablet"));
            });
        }

        [Fact]
        public void SubscriptionOnAnotherDeviceReachesThisOne()
        {
            OnMainThread(() =>
            {
                LogIn(Alice);
                // The subscription is made from the other device with Sync set, so it can only
                // reach this app through the cloud.
                Post<RPCAnnouncementsResponse>(new RPCDeviceSubscriptionRequest { Device = OtherDevice(), UserId = Alice.User.UserId, Session = Alice.Session, Sync = true, TickerId = Ticker.TickerId, FeedId = FeedId, Subscription = true, Enable = true, AddTickerSubscription = true });

                TickerTests.Open(App, "Subscribed tickers", "Harbour news");
                Assert.Contains(FeedId, TickerManager.GetAllSubscriptions()[Ticker.TickerId].SubscriptionList);
                // A message posted to the subscribed feed must appear on this device's timeline
                // after a refresh.
                Post<RPCFeedPostMessageResponse>(new RPCFeedPostMessageRequest { UserId = Alice.User.UserId, Session = Alice.Session, TickerId = Ticker.TickerId, FeedId = FeedId, Title = "Ferry late", Message = "Ferry late" });
                App.Menu("Timeline");
                App.Phone.Refresh();
                Assert.True(App.RunUntil(() => App.Find<ViewCell>("Ferry late") != null), App.Phone.Screen());
            });
        }
    }
}
