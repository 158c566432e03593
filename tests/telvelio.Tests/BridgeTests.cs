/*
 * Tests the bridge service: each config type's Test check, the parse of documents from sites
 * reached over https, the scheduling of sync rounds, and feed date parsing. A static HttpListener
 * on a free loopback port serves one document at a time, chosen by the static served, doc and
 * status fields, and HttpClient.DefaultProxy is pointed at it so a config's own URL is answered
 * locally. The https cases build the processor by name, invoke its private ProcessResponse and
 * read its private TestSuccessfull field. StepBridge swaps the work done per URL for a delegate,
 * so the sync tests can count calls or hold steps open.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using telvelio.bridgeservice;
using Xunit;

namespace telvelio.Tests
{
    /// <summary>
    /// The Test button of the connector page: BridgeConfigExtension.TestConfig on a config of each type.
    /// </summary>
    [Collection("Resolver")]
    public class BridgeTests
    {
        /// <summary>
        /// Minimal one-item documents: RSS here, Atom with a media group next, then a listing in
        /// JSON.
        /// </summary>
        const string Rss = "<rss><channel><item><title>T</title><link>http://a.b/1</link><description>D</description></item></channel></rss>";
        const string Atom = "<feed xmlns='http://www.w3.org/2005/Atom' xmlns:media='http://search.yahoo.com/mrss/'><entry><link href='http://y.t/1'/>"
            + "<media:group><media:title>T</media:title><media:description>D</media:description><media:thumbnail url='http://y.t/1.jpg'/></media:group></entry></feed>";
        /// <summary>
        /// Keys and strings are single-quoted, which Json.NET accepts.
        /// </summary>
        const string Listing = "{kind:'Listing',data:{children:[{kind:'t3',data:{permalink:'/r/s/1',title:'T'}}]}}";

        static readonly string home;
        /// <summary>
        /// Set by each case before its request and read by the listener on every request.
        /// </summary>
        static string served, doc;
        static int status;

        /// <summary>
        /// One listener, reached on 127.0.0.1, serves the document at its host and path, directly and as the plain HTTP proxy; others give 404.
        /// </summary>
        static BridgeTests()
        {
            // Port 0 lets the system pick a free port; only its number is kept, and the
            // TcpListener is stopped so HttpListener can bind it.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            home = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            var listener = new HttpListener();
            // A proxied request names its site's host, which only a wildcard prefix takes (it binds every interface).
            listener.Prefixes.Add(home.Replace("127.0.0.1", "*"));
            listener.Start();
            // The serving loop runs for the life of the process and never stops the listener.
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    // A request is served only when its host plus path and query equals served
                    // exactly; anything else gets 404 and no body.
                    var found = context.Request.Url.Host + context.Request.Url.PathAndQuery == served;
                    context.Response.StatusCode = found ? status : 404;
                    if (found)
                        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(doc));
                    context.Response.Close();
                }
            });
        }

        static BridgeConfig Config(string type, string fields)
        {
            // Each ~ becomes the listener's base URL, so {Url:'~feed'} names /feed on the loopback
            // port; the JSON is read into the config class for that bridge type.
            return (BridgeConfig)JsonConvert.DeserializeObject(fields.Replace("~", home), BridgeConfig.GetConfigType(Enum.Parse<BridgeType>(type)));
        }

        [Theory]
        [InlineData("RSS", "{Url:'~feed'}", Rss, true)]
        [InlineData("RSS", "{Url:'~feed'}", Rss, false, 404)]
        [InlineData("RSS", "{Url:'~feed'}", "<html><body>T</body></html>", false)]
        [InlineData("YouTube", "{Name:'c',Type:0}", Atom, true)]
        [InlineData("Reddit", "{Subreddit:'s'}", Listing, true)]
        [InlineData("Reddit", "{Subreddit:'s'}", "{kind:'Listing'}", false)]
        [InlineData("Tumblr", "{BlogName:'b'}", Rss, true)]
        [InlineData("BuzzFeed", "{SectionName:'s'}", Rss, true)]
        [InlineData("Flickr", "{UserGroup:'u'}", Rss, true)]
        [InlineData("DeviantArt", "{Name:'n'}", Rss, true)]
        public async Task TestFetchesTheConfigsUrlAndParsesIt(string type, string fields, string document, bool passes, int code = 200)
        {
            var config = Config(type, fields);
            var uri = new Uri(config.GetUrl());
            (served, doc, status) = (uri.Host + uri.PathAndQuery, document, code);
            var proxy = HttpClient.DefaultProxy;
            // DefaultProxy is process-wide, so it is swapped only for this call and restored in
            // finally.
            HttpClient.DefaultProxy = new WebProxy(home);
            try
            {
                // The failing cases are a 404, an HTML page given as a feed, and a listing with no
                // children.
                Assert.Equal(passes, await config.TestConfig());
            }
            finally
            {
                HttpClient.DefaultProxy = proxy;
            }
        }

        /// <summary>
        /// These sites are called over https, which a plain proxy can't answer: the processor's parse runs on the document.
        /// </summary>
        [Theory]
        [InlineData("Instagram", "{Account:'a'}", "{status:'ok',items:[{link:'http://i.g/1',caption:{text:'T'}}]}", true)]
        [InlineData("Facebook", "{Account:'a'}", "<meta property='al:android:url' content=\"fb://page/1\">", true)]
        [InlineData("Facebook", "{Account:'a'}", "<html>not a page</html>", false)]
        [InlineData("Pinterest", "{User:'u'}", Rss, true)]
        public async Task TestParsesTheHttpsSitesDocument(string type, string fields, string doc, bool passes)
        {
            var config = Config(type, fields);
            // The processor type is looked up as the bridge type followed by Processor in the
            // bridgeservice namespace, throwing if absent, and built with one null argument.
            var processor = Activator.CreateInstance(typeof(Processor).Assembly.GetType("telvelio.bridgeservice." + type + "Processor", true), new object[] { null });
            var urlData = new UrlData(config.GetUrl());
            // The URL data gets one sync item holding the config before the parse runs on it.
            urlData.AddSyncItem(new BridgeSyncItem { Config = config });
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            await (Task)processor.GetType().GetMethod("ProcessResponse", flags).Invoke(processor, new object[] { Encoding.UTF8.GetBytes(doc), urlData });
            // The result is read from the private field the parse sets, through the same binding
            // flags.
            Assert.Equal(passes, typeof(Processor).GetField("TestSuccessfull", flags).GetValue(processor));
        }

        /// <summary>
        /// A bridge whose processor runs the step for each URL; a host is due again once its sync is done.
        /// </summary>
        class StepBridge : Bridge
        {
            public StepBridge(int tasks, Func<UrlData, Task> step) : base(BridgeType.RSS, null, new StepProcessor(step))
            {
                // The number of URLs a round may process at once.
                MaxTaskCount = tasks;
                // No delay is added between steps.
                ProcessDelay = TimeSpan.Zero;
            }

            class StepProcessor : Processor
            {
                readonly Func<UrlData, Task> step;

                public StepProcessor(Func<UrlData, Task> step) : base(null)
                {
                    this.step = step;
                }

                public override Task ProcessUrlData(UrlData urlData) => step(urlData);
            }
        }

        static BridgeSyncItem Item(long feed, string url) => new BridgeSyncItem { FeedId = feed, BridgeType = BridgeType.RSS, Config = new RssConfig { Url = url } };

        [Fact]
        public async Task AFailedSyncFreesItsSlotAndHostForTheNextRound()
        {
            var calls = 0;
            // Every step throws, so a second call can only happen if the failed sync released its
            // single slot and its host for the next round.
            var bridge = new StepBridge(1, url => { Interlocked.Increment(ref calls); throw new HttpRequestException("feed down"); });
            bridge.QueueSyncItem(Item(1, "http://a.example/feed"));

            // At most 100 rounds 20 ms apart, stopping as soon as the second call is seen, so
            // exactly two calls are expected.
            for (var i = 0; i < 100 && calls < 2; i++)
            {
                await bridge.UpdateAndSync();
                await Task.Delay(20);
            }

            Assert.Equal(2, calls);
        }

        [Fact]
        public async Task ARoundWithEveryHostBusyAndASlotFreeEnds()
        {
            var done = new TaskCompletionSource<bool>();
            // Every step waits on a task that only finally completes, so both hosts stay busy
            // while one of the three slots is free; the round must still return instead of waiting
            // for a host.
            var bridge = new StepBridge(3, url => done.Task);
            bridge.QueueSyncItem(Item(1, "http://a.example/feed"));
            bridge.QueueSyncItem(Item(2, "http://b.example/feed"));
            try
            {
                var round = Task.Run(bridge.UpdateAndSync);
                // WhenAny returns whichever task finishes first, and Same checks that it was the
                // round, not the five-second delay.
                Assert.Same(round, await Task.WhenAny(round, Task.Delay(TimeSpan.FromSeconds(5))));
            }
            finally
            {
                // Completes the held steps so none stays pending after the test.
                done.SetResult(true);
            }
        }

        class DateParser : FeedParser
        {
            /// <summary>
            /// Exposes ParseDate, which is reachable from a subclass of FeedParser.
            /// </summary>
            public DateTime Parse(string date) => ParseDate(date);
        }

        /// <summary>
        /// 12:00 in a zone two hours ahead of UTC is 10:00 UTC, whether the zone is given by
        /// abbreviation or by numeric offset.
        /// </summary>
        [Theory]
        [InlineData("Tue, 10 Jun 2014 12:00:00 CEST", "2014-06-10T10:00:00")]
        [InlineData("Tue Jun 10 12:00:00 +0200 2014", "2014-06-10T10:00:00")]
        public void AFeedsDateWithItsZoneIsReadInUniversalTime(string date, string universal)
        {
            Assert.Equal(DateTime.Parse(universal), new DateParser().Parse(date));
        }
    }
}
