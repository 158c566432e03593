/*
 * Exercises the ticker admin screens end to end: creating tickers, what a member sees,
 * information, logo, channels and their connectors, ordering, members and API tokens. Each test
 * runs inside Test, which starts a fresh app against the server started in the constructor. Most
 * tests begin with Admin, which registers a user through the UI and creates a ticker, ending on
 * its admin page. Wait, Item, Tap and Type find the screen's elements by text through RunUntil, Do
 * applies a direct phone action and then runs pending work, and Run pumps the app until a task
 * finishes. Results are checked on the server by reading the ticker back with Ticker. A local
 * HttpListener (feeds) stands in for external feed sites.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SkiaSharp;
using telvelio.shared.RPC;
using telvelio.system;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    [Collection("Resolver")]
    public class TickerAdminTests : IDisposable
    {
        readonly telvelio.server.Server server = new telvelio.server.Server();
        readonly string address = AppHost.FreeAddress();
        AppHost app;
        /// <summary>
        /// Created only by connector tests and null otherwise, hence the null check in Dispose.
        /// </summary>
        HttpListener feeds;

        public TickerAdminTests()
        {
            server.Start(address);
        }

        public void Dispose()
        {
            server.Stop();
            feeds?.Stop();
        }

        /// <summary>
        /// Runs the test on a freshly installed app, which stops before the test returns (its main thread is the test's).
        /// </summary>
        void Test(Action test)
        {
            // app is assigned in the using so the helpers can reach it, and it is disposed when
            // the test returns or throws.
            using (app = AppHost.Start(address))
                test();
        }

        Element Wait(string text)
        {
            Element found = null;
            // The lambda keeps the element it found, so the element is returned without a second
            // search; the text doubles as the failure message.
            Assert.True(app.RunUntil(() => (found = app.Find<Element>(text)) != null), text);
            return found;
        }

        void Tap(string text) => app.Tap(Wait(text));

        /// <summary>
        /// The first view of that kind on the screen whose text contains the text, once shown.
        /// </summary>
        launcher.Phone.Item Item(string kind, string text = "")
        {
            launcher.Phone.Item found = null;
            // An empty text matches any item of the kind, because every string contains the empty
            // string.
            Assert.True(app.RunUntil(() => (found = app.Phone.Items().FirstOrDefault(i => i.Kind == kind && i.Text.Contains(text))) != null), kind + " " + text);
            return found;
        }

        void Pick(string choice) => Do(() => app.Phone.Pick(Item("picker"), choice));

        void Do(Action touch)
        {
            touch();
            // Running pending work lets the effects of a raw phone action settle before the next
            // step looks at the screen.
            app.Phone.RunPending();
        }

        /// <summary>
        /// Entries are found by their placeholder, which shows in parentheses.
        /// </summary>
        void Type(string placeholder, string text) => app.Type(Wait("(" + placeholder + ")"), text);

        string Answer(string text)
        {
            Assert.True(app.RunUntil(() => app.Dialog != null));
            // The dialog text is read before answering, because answering closes the dialog.
            string dialog = app.Dialog;
            app.Answer(text);
            return dialog;
        }

        T Run<T>(Task<T> task)
        {
            Assert.True(app.RunUntil(() => task.IsCompleted));
            return task.Result;
        }

        /// <summary>
        /// Registers anna through the app and creates her ticker; ends on its admin page.
        /// </summary>
        void Admin()
        {
            Tap("Next");
            app.Phone.Menu();
            Tap("Tickers");
            Tap("Register");
            Type("User name", "anna");
            Type("Password", "secret1");
            Type("E-mail address", "anna@example.org");
            Tap("Register");
            Answer("OK");
            app.Phone.Back();
            Tap("Create ticker");
            Type("Ticker name", "Harbour News!");
            // The identifier is derived from the name: "Harbour News!" becomes "harbournews",
            // lower case with the space and punctuation dropped.
            Assert.Equal("harbournews", ((Entry)Wait("harbour")).Text);
            Tap("Create");
            Wait("Add channel");
        }

        void AddChannel(string name)
        {
            Tap("Add channel");
            Type("Channel name", name);
            Tap("Create");
            // Channel rows show the name followed by the connector type, which is "None" until one
            // is set.
            Wait(name + " None");
        }

        /// <summary>
        /// On the connector page: an RSS feed served on this machine, tested.
        /// </summary>
        void TestRssFeed()
        {
            feeds = new HttpListener();
            // The address serves as a listener prefix and is joined directly with feed.xml, so it
            // ends with a slash.
            string url = AppHost.FreeAddress();
            feeds.Prefixes.Add(url);
            feeds.Start();
            // The callback is not registered again, so this listener answers exactly one request:
            // one connection test each.
            feeds.BeginGetContext(r =>
            {
                var context = feeds.EndGetContext(r);
                var rss = Encoding.UTF8.GetBytes("<rss version=\"2.0\"><channel><title>Port</title><item><title>Pier 4 closed</title><link>http://pier.example/4</link><guid>4</guid></item></channel></rss>");
                context.Response.OutputStream.Write(rss);
                context.Response.Close();
            }, null);
            Type("Feed address", url + "feed.xml");
            Tap("Test connection");
            Assert.Contains("successful", Answer("OK"));
            app.Phone.Back();
        }

        /// <summary>
        /// Registers ben from another device.
        /// </summary>
        RPCUserResult Ben()
        {
            // The hello and the user creation go straight to the server, so this user exists there
            // but never signs in to the app.
            var hello = Run(new Client(new RPCDeviceHelloRequest { Device = new RPCDeviceEx { OS = OS.ANDROID } }, false, false, default).Post<RPCDeviceHelloResponse>()).Result;
            var device = new RPCDevice { DeviceId = hello.DeviceId, SessionId = hello.SessionId };
            return Run(new Client(new RPCUserCreateRequest { Device = device, User = new RPCUser { Name = "ben", Password = "secret2", Email = "ben@example.org" } }, false, false, default).Post<RPCUserCreateResponse>()).Result;
        }

        /// <summary>
        /// Reads back the first personal ticker in full (second argument true), as the server now
        /// holds it.
        /// </summary>
        RPCTickerEx Ticker() => Run(App.Instance.GetPersonalTicker(CoreInfo.GetPersonalTickerList()[0].TickerId, true));

        [Fact]
        public void MyTickersOpensTheAdminPageAndAMemberSeesLess() => Test(() =>
        {
            Admin();
            var ben = Ben();
            var quay = Run(new Client(new RPCTickerCreateRequest { UserId = ben.User.UserId, Session = ben.Session, Ticker = new RPCTickerEx { Name = "Quay", Identifier = "quay" } }, false, false, default).Post<RPCTickerCreateResponse>()).Result;
            // The other user adds the app's user to their ticker with the writer role only.
            Run(new Client(new RPCTickerUserAddRequest { UserId = ben.User.UserId, Session = ben.Session, TickerId = quay.TickerId, NewUser = "anna", Role = RPCTickerUser.WriterRole }, false, false, default).Post<RPCTickerUserAddResponse>());
            app.Phone.Back();
            // Refreshes the personal ticker list so My tickers shows the joined ticker as well.
            Run(App.Instance.GetPersonalTickerList(true));
            Tap("My tickers");
            Wait("Harbour News!");
            Tap("Quay");
            Wait("View as subscriber");
            // As a writer the user gets the subscriber view but no Information entry.
            Assert.Null(app.Find<Element>("Information"));
        });

        [Fact]
        public void AChannelAddedAfterMyTickersIsOfferedByWriteMessageAfterARestart() => Test(() =>
        {
            Admin();
            app.Phone.Back();
            Tap("My tickers");
            Tap("Harbour News!");
            AddChannel("Weather");
            // After the restart the Write message picker must still offer the channel added
            // earlier, so the app must have saved it.
            app.Restart();
            app.Phone.Menu();
            Tap("Tickers");
            Tap("Write message");
            Do(() => app.Phone.Pick(Item("picker", "(none)"), "Weather"));
        });

        [Fact]
        public void ATakenIdentifierIsRefused() => Test(() =>
        {
            Admin();
            app.Phone.Back();
            Tap("Create ticker");
            // This name yields the same identifier as "Harbour News!", "harbournews", so the
            // server refuses it.
            Type("Ticker name", "Harbour news");
            Tap("Create");
            Assert.Contains("already taken", Answer("OK"));
            // Only the first ticker exists after the refusal.
            Assert.Single(CoreInfo.GetPersonalTickerList());
        });

        [Fact]
        public void InformationRefusesABadUrlAndSavesTheChanges() => Test(() =>
        {
            Admin();
            Tap("Information");
            Pick("News");
            Type("Web address", "not a url");
            Tap("Save");
            Assert.Contains("valid web address", Answer("OK"));
            // Replaces the refused text in the same entry.
            app.Type(Wait("not a url"), "http://harbour.example/");
            Tap("Save");
            // The header shows the ticker name and then its category, separated by two spaces.
            Wait("Harbour News!  News");
            // A theme change redraws the header with the saved ticker.
            var themed = ThemeManager.ThemeUpdated(false);
            Assert.True(app.RunUntil(() => themed.IsCompleted));
            Assert.NotNull(app.Find<Element>("Harbour News!  News"));
            Assert.Equal("http://harbour.example/", Ticker().Url);
            Assert.Equal(RPCTickerCategory.News, Ticker().Category);
        });

        [Fact]
        public void ThePickedLogoIsWhatTheServerServes() => Test(() =>
        {
            Admin();
            string png = Path.GetTempFileName();
            using (var bitmap = new SKBitmap(300, 200))
            using (var file = File.OpenWrite(png))
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            Tap("Logo");
            Do(() => app.Phone.Tap(Item("tap", "(none)")));
            Do(() => app.Phone.File(png));
            Item("tap", "(picture)");
            Tap("Save");
            Wait("Add channel");
            // Resolves the ticker's logo to a URL and downloads what the server serves for it.
            var logo = Run(new System.Net.Http.HttpClient().GetByteArrayAsync(Resolver.Resolve(Ticker().Logo, RPCMediaOptions.NONE)));
            // A 300 × 200 image was picked, so a width of 180 shows the check is on the file the
            // server serves, not the file uploaded.
            Assert.Equal(180, SKBitmap.Decode(logo).Width);
        });

        [Fact]
        public void AnImageFileOpenElsewhereLoadsIntoTheMemoryCache() => Test(() =>
        {
            string png = Path.GetTempFileName();
            using (var bitmap = new SKBitmap(30, 20))
            using (var file = File.OpenWrite(png))
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            var source = new ExtendedFileImageSource { File = png, CacheInMemory = true };
            // The image file stays open for reading while it loads, and the load must still
            // succeed.
            using (File.OpenRead(png))
                Assert.Equal(30, Run(new ExtendedFileImageSourceHandler().LoadImageAsync(source, app.Phone.Activity)).Width);
            // With CacheInMemory set, loading leaves the image bytes in the source's memory cache.
            Assert.NotNull(source.GetMemoryCache<byte[]>());
            File.Delete(png);
        });

        [Fact]
        public void DeletingATickerAsksFirst() => Test(() =>
        {
            Admin();
            Tap("Delete ticker");
            Do(() => app.Phone.Tap(Item("button", "Delete")));
            // No keeps the ticker, and the second tap with Yes deletes it.
            Answer("No");
            Do(() => app.Phone.Tap(Item("button", "Delete")));
            Answer("Yes");
            Assert.True(app.RunUntil(() => app.Page is TickerAdminPage == false && app.Page is DeleteTickerPage == false));
            Assert.Empty(CoreInfo.GetPersonalTickerList());
        });

        [Fact]
        public void ChannelsAreAddedWithTheMatureSwitchAndAnRssConnector() => Test(() =>
        {
            Admin();
            var device = CoreInfo.GetDeviceEx();
            // Raising the device's feature level locally makes the channel form show the mature
            // switch that is toggled below.
            device.FeatureLevel = (long)FeatureLevel.EnableMature;
            CoreInfo.SetDevice(device);
            Tap("Add channel");
            Type("Channel name", "Night");
            Do(() => app.Phone.Toggle(Item("switch")));
            Tap("Create");
            Tap("Add RSS channel");
            TestRssFeed();
            Type("Channel name", "Port");
            Tap("Create");
            Wait("Port RSS");
            var ticker = Ticker();
            Assert.True(ticker.FeedsEx.Single(f => f.Name == "Night").MatureContent);
            // The connector's config data holds the tested feed address.
            Assert.Contains("/feed.xml", ticker.FeedsEx.Single(f => f.Name == "Port").ConfigData);
        });

        [Fact]
        public void AChannelGetsAConnectorAndIsDeleted() => Test(() =>
        {
            Admin();
            AddChannel("Quay");
            Tap("Quay None");
            Tap("None");
            Pick("RSS");
            TestRssFeed();
            Tap("Save");
            Tap("Quay RSS");
            Tap("Delete channel");
            Answer("Yes");
            Wait("Add a channel");
            Assert.Empty(Ticker().FeedsEx);
        });

        [Fact]
        public void ADeviantArtConnectorReopensWithItsJournalSourceAndKeepsItWhenTestedAgain() => Test(() =>
        {
            // The site is reached through a plain proxy on this machine that answers every request with a feed.
            feeds = new HttpListener();
            string proxy = AppHost.FreeAddress();
            // The wildcard host lets the listener accept requests whatever host they name.
            feeds.Prefixes.Add(proxy.Replace("127.0.0.1", "*"));
            feeds.Start();
            AsyncCallback serve = null;
            // Re-registers itself before answering, so every request gets the feed, unlike
            // TestRssFeed's listener, which answers only once.
            serve = r =>
            {
                var context = feeds.EndGetContext(r);
                feeds.BeginGetContext(serve, null);
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<rss><channel><item><title>T</title><link>http://a.b/1</link></item></channel></rss>"));
                context.Response.Close();
            };
            feeds.BeginGetContext(serve, null);
            void TestAndSave()
            {
                var oldProxy = System.Net.Http.HttpClient.DefaultProxy;
                // The proxy is swapped only for the connection test and restored in finally, even
                // when the assertion fails.
                System.Net.Http.HttpClient.DefaultProxy = new WebProxy(proxy);
                try
                {
                    Tap("Test connection");
                    Assert.Contains("successful", Answer("OK"));
                }
                finally
                {
                    System.Net.Http.HttpClient.DefaultProxy = oldProxy;
                }
                app.Phone.Back();
                Tap("Save");
            }
            Admin();
            AddChannel("Art");
            Tap("Art None");
            Tap("None");
            Pick("DeviantArt");
            // Switches the source picker from Gallery to Journal.
            Do(() => app.Phone.Pick(Item("picker", "Gallery"), "Journal"));
            Type("Artist", "bob");
            TestAndSave();
            Tap("Art DeviantArt");
            Tap("DeviantArt");
            // Reopening must show Journal, which shows that the saved config kept the source.
            Item("picker", "Journal");
            // Tested again unchanged, the config equals the saved one, so Save has nothing to send.
            TestAndSave();
            // Save had nothing to send, so the edit page is still open.
            Assert.IsType<FeedEditPage>(app.Page);
            var saved = Newtonsoft.Json.JsonConvert.DeserializeObject<telvelio.bridgeservice.DeviantArtConfig>(Ticker().FeedsEx.Single(f => f.Name == "Art").ConfigData);
            Assert.Equal(telvelio.bridgeservice.DeviantArtConfig.SourceType.Journal, saved.Type);
        });

        [Fact]
        public void ChannelsAreReordered() => Test(() =>
        {
            Admin();
            AddChannel("Quay");
            AddChannel("Dock");
            Tap("Change order");
            Tap("icon e900");  // the first row's down arrow
            Tap("Save");
            Wait("Add channel");
            // The first row's down arrow swaps the two channels, so sorting by SortOrder gives
            // Dock and then Quay.
            Assert.Equal(new[] { "Dock", "Quay" }, Ticker().FeedsEx.OrderBy(f => f.SortOrder).Select(f => f.Name));
        });

        [Fact]
        public void ACoWorkerIsAddedByMailChangedAndRemoved() => Test(() =>
        {
            Ben();
            Admin();
            Tap("Add member");
            // The member is found by e-mail address rather than by user name.
            Type("User name or e-mail", "ben@example.org");
            Tap("Add");
            Tap("ben Writer");
            Pick("Administrator");
            Tap("Save");
            Tap("ben Administrator");
            Tap("Remove member");
            Answer("Yes");
            Wait("Add member");
            // After the removal only the ticker's creator remains a member.
            Assert.Single(Ticker().UsersEx);
        });

        [Fact]
        public void TheApiTokenIsShownAndRevoked() => Test(() =>
        {
            Admin();
            Tap("API token");
            Tap("Generate token");
            // Done when the token view page shows six items whose text is six characters long.
            Assert.True(app.RunUntil(() => app.Page is ApiTokenViewPage && app.Phone.Items().Count(i => i.Text.Length == 6) == 6));
            app.Phone.Back();
            Tap("Revoke token");
            Wait("Generate token");
        });
    }
}
