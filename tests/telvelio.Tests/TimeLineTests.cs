/*
 * Exercises the timeline end to end through one app booted by the Writer class fixture. The
 * fixture registers a user through the screens, creates her ticker and channel, subscribes her,
 * and is then shared by every test here. The test class constructor returns each test to the
 * Tickers page. Tests write messages with Write and tap, type and wait through Writer. Some tests
 * bypass the screens and drive the managers and storage directly, and one runs the Launcher in its
 * own process against the same server. Host output is collected in shown, so toasts, shares and
 * opened links can be asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using telvelio.launcher;
using telvelio.shared.RPC;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    /// <summary>
    /// The timeline and messages (T1-T9): one user writes to a channel of her ticker and reads it in her timeline.
    /// </summary>
    /// <summary>
    /// The app booted once for these tests, with a user, her ticker "Daily News" and its channel "Sports" shown in her timeline.
    /// </summary>
    public sealed class Writer : IDisposable
    {
        readonly telvelio.server.Server server = new telvelio.server.Server();
        public readonly AppHost app;
        public readonly string Address = AppHost.FreeAddress();
        public readonly List<string> shown = new List<string>();
        /// <summary>
        /// Taken at construction, before the constructor redirects the host output, and restored on
        /// Dispose.
        /// </summary>
        readonly Action<string> oldShow = Android.App.Host.Show;

        public Writer()
        {
            server.Start(Address);
            app = AppHost.Start(Address);
            // From here on every toast, share and opened link lands in shown.
            Android.App.Host.Show = shown.Add;
            Tap("Next");
            Go("Tickers");
            Tap("Register");
            Type<Entry>("User name", "writer");
            Type<Entry>("Password", "secret123");
            // The button flag keeps this from matching a non-button item with the same text.
            Tap("Register", true);
            Answer("OK");
            app.Phone.Back();
            Tap("Create ticker");
            Type<Entry>("Ticker name", "Daily News");
            Tap("Create", true);
            Tap("Add channel");
            Type<Entry>("Channel name", "Sports");
            Tap("Create", true);
            Tap("View as subscriber");
            Wait(() => Find<Switch>("off") != null);
            // Subscribes the author to her own ticker, so the Sports messages reach her timeline.
            app.Phone.Toggle(app.Phone.Items().First(i => i.Element is Switch));
            Go("Tickers");
        }

        public void Dispose()
        {
            // Makes the disposing thread the main one, as Wait does for test threads, before the
            // app is disposed.
            Android.OS.Looper.MainLooper.Prepare();
            Android.App.Host.Show = oldShow;
            app.Dispose();
            server.Stop();
        }

        /// <summary>
        /// Runs the app until the condition holds; the calling test's thread (and context) becomes the main one.
        /// </summary>
        public void Wait(Func<bool> condition)
        {
            Android.OS.Looper.MainLooper.Prepare();
            Assert.True(app.RunUntil(condition), app.Phone.Screen());
        }

        public T Find<T>(string text) where T : Element => app.Find<T>(text);

        public void Tap(string text, bool button = false)
        {
            // Skips list rows and, with button set, anything that is not a button.
            Func<Phone.Item> item = () => app.Phone.Items().FirstOrDefault(i => i.Kind != "row" && i.Text.Contains(text) && (!button || i.Element is Button));
            Wait(() => item() != null);
            // The item is looked up again for the tap, since the screen may have changed while
            // waiting.
            app.Phone.Tap(item());
            // Runs what the tap queued before returning.
            app.Phone.RunPending();
        }

        public void Type<T>(string text, string value) where T : Element
        {
            Wait(() => Find<T>(text) != null);
            app.Type(Find<T>(text), value);
        }

        public void Go(string menu)
        {
            app.Phone.Menu();
            Tap(menu);
        }

        public void Answer(string text)
        {
            Wait(() => app.Dialog != null);
            app.Answer(text);
        }

        /// <summary>
        /// Writes a message to the Sports channel and opens the timeline.
        /// </summary>
        public void Write(string text, string url = null)
        {
            Go("Tickers");
            Tap("Write message");
            // Either picker text shows that the form is ready, whether or not a channel was
            // remembered.
            Wait(() => Find<Picker>("Sports") != null || Find<Picker>("(none)") != null);
            // The channel picker is the last picker on the screen.
            app.Phone.Pick(app.Phone.Items().Last(i => i.Element is Picker), "Sports");
            Type<Editor>("()", text);
            if (url != null)
                Type<Entry>("Link", url);
            Tap("Send", true);
            Wait(() => shown.Contains("toast: Message sent."));
            // Cleared so that the next wait for a toast cannot match this one.
            shown.Clear();
            Go("Timeline");
            app.Phone.Refresh();
            // The refresh fetches the new message, and the wait ends once its card is shown.
            Wait(() => Find<ViewCell>(text) != null);
        }

        /// <summary>
        /// Taps an icon of the first message's card (e912 details, e90e share, e90b/e90c favourite, e911 read).
        /// </summary>
        public void Icon(string code) => Tap("icon " + code);

        /// <summary>
        /// Taken from the first cell containing Sports, which the Write callers treat as the
        /// message just written.
        /// </summary>
        internal RPCMessage First => ((TimeLineMessageViewItem)Find<ViewCell>("Sports").BindingContext).Message;
    }

    [Collection("Resolver")]
    public class TimeLineTests : IClassFixture<Writer>
    {
        readonly Writer w;

        public TimeLineTests(Writer writer)
        {
            w = writer;
            // xUnit builds this class for each test, so every test starts from the Tickers page
            // whatever state the previous one left.
            w.Go("Tickers");
        }

        [Fact]
        public void T9_AMessageNeedsAChannelAndReachesTheTimeline()
        {
            // Clearing the remembered channel makes the picker start at (none), so the send below
            // is refused with a dialog.
            App.Instance.SetProp("POSTFEEDID", 0L);
            w.Tap("Write message");
            w.Wait(() => w.Find<Picker>("(none)") != null);
            w.Type<Editor>("()", "Kickoff");
            w.Tap("Send", true);
            Assert.Contains("choose a channel", w.app.Dialog);
            w.Answer("OK");
            w.app.Phone.Back();

            w.Write("The season starts today.");
            w.Go("Tickers");
            w.Tap("Write message");
            // After a successful send the picker starts at Sports, the channel remembered from
            // that send.
            w.Wait(() => w.Find<Picker>("Sports") != null);
        }

        [Fact]
        public void T1_RefreshShowsNewMessagesAboveTheWelcomeAndAllOfAFullWindow()
        {
            w.Write("First");
            w.Write("Second");
            // Non-empty rows from top to bottom: newest first, welcome message last.
            var rows = w.app.Phone.Items().Where(i => i.Kind == "row" && i.Text.Length > 0).Select(i => i.Text).ToList();
            Assert.Contains("Second", rows[0]);
            Assert.Contains("First", rows[1]);
            Assert.Contains("Welcome", rows.Last());
            // The list's renderer keeps the row the user was reading, the welcome message, in place.
            var list = w.app.Phone.Items().First(i => i.List != null).List;
            // The index of the first visible row of the native list behind the renderer.
            int reading = ((Android.Widget.ListView)((ExtendedListView)list).ResetListView.Target).FirstVisiblePosition;
            Assert.Same(WelcomePage.WelcomeMessage, ((TimeLineMessageViewItem)((System.Collections.IList)list.ItemsSource)[reading]).Message);
            var sports = w.First;
            // Posts 52 messages straight to the server as the logged-in user, bypassing the
            // screens.
            for (int i = 0; i < 52; i++)
                Tickers.Post<RPCFeedPostMessageResponse>(new RPCFeedPostMessageRequest { UserId = CoreInfo.GetUserId(0), Session = CoreInfo.GetUserSession(), TickerId = sports.TickerId, FeedId = sports.FeedId, Title = "Bulk", Message = "Bulk " + i });
            w.app.Phone.Refresh();
            // All 52 must show after a single refresh.
            w.Wait(() => w.app.Phone.Items().Count(i => i.Kind == "row" && i.Text.Contains("Bulk ")) == 52);
        }

        [Fact]
        public void T2_MarkOneAndAllAsRead()
        {
            w.Tap("Settings");
            w.Wait(() => w.app.Page is SettingePage && w.Find<Label>("Mark as read button") != null);
            // Turns on the Mark as read button setting before the messages are written.
            w.app.Toggle("Mark as read button");
            w.app.Phone.Back();
            w.Write("Old news");
            w.Write("News");
            var news = w.First;
            w.Icon("e911");
            Assert.True(MarkAsReadManager.IsRead(news.MessageId));
            ((IMenuItemController)w.app.Phone.ToolbarItems().First(t => t.Text == "Mark as read")).Activate();
            // The previous message, Old news, is read too; this relies on the two ids being
            // consecutive.
            Assert.True(MarkAsReadManager.IsRead(news.MessageId - 1));
        }

        [Fact]
        public void T3_DetailsFromTheCardAndByLink()
        {
            w.Write("Details");
            w.Icon("e912");
            w.Wait(() => w.Find<Label>("Published") != null);
            w.app.Phone.Back();
            // The message link is built from the external id, so that id must be set.
            var link = "https://app-links.example/m/" + w.First.ExternalId;
            Assert.NotEqual(0, w.First.ExternalId);
            w.Go("Tickers");
            // The app handles the link itself and opens the message page, where the author is
            // offered deletion.
            Assert.True(App.CheckBrowsingRequest(link));
            w.Wait(() => w.app.Page is MessagePage && w.Find<View>("Delete message") != null);
        }

        [Fact]
        public void T4_LinkOpensTheInAppBrowserOrTheOutsideOne()
        {
            w.Write("Read more", "https://example.org/more");
            w.Tap("Read more");
            w.Wait(() => w.app.Page is BrowserPage);
            w.app.Phone.Back();
            // With the internal browser off, the link goes to the host instead.
            CoreInfo.Settings.UseInternalBrowser = false;
            w.Tap("Read more");
            w.Wait(() => w.shown.Contains("open: https://example.org/more"));
        }

        [Fact]
        public void T5_ImageFullScreenIsSavedToPictures()
        {
            string photo = Path.Combine(Android.App.Host.DataFolder, "photo.jpg");
            // Writes a 40 by 30 JPEG into the data folder for the file picker to return.
            using (var bitmap = new SkiaSharp.SKBitmap(40, 30))
            using (var file = File.Create(photo))
                SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80).SaveTo(file);
            w.Tap("Write message");
            w.Wait(() => w.Find<Picker>("Daily News") != null);
            w.app.Phone.Pick(w.app.Phone.Items().Last(i => i.Element is Picker), "Sports");
            w.Type<Editor>("()", "Look");
            // The placeholder image opens the file picker; the close icon then shows that the
            // picture is attached.
            w.Tap("Transparent.png");
            w.app.Phone.File(photo);
            w.Wait(() => w.Find<View>("icons/ic_close.png") != null);
            w.Tap("Send", true);
            w.Wait(() => w.shown.Contains("toast: Message sent."));
            w.shown.Clear();
            w.Go("Timeline");
            w.app.Phone.Refresh();
            w.Wait(() => w.Find<ViewCell>("Look") != null);
            w.Tap("(picture)");
            w.Wait(() => w.app.Page is ImagePage);
            w.Tap("icons/ic_save.png");
            w.Answer("Yes");
            // Exactly one JPEG must be found under storage after saving, subfolders included.
            Assert.Single(Directory.GetFiles(Path.Combine(Android.App.Host.DataFolder, "storage"), "*.jpg", SearchOption.AllDirectories));
            w.Tap("icons/ic_close.png");
        }

        /// <summary>
        /// The Launcher, started on this app's data folder, ends as a phone ends the app: through its unhandled-exception handler.
        /// </summary>
        [Fact]
        public void S4_ANonImageFileForTheImagePickerEndsTheAppWithACrashDump()
        {
            string notes = Path.Combine(Android.App.Host.DataFolder, "notes.txt");
            File.WriteAllText(notes, "not an image");
            // Launcher.dll runs in its own process with all three streams redirected, so the test
            // can send commands and read the screens it prints.
            var start = new System.Diagnostics.ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Launcher.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            // Points the launcher at this app's data folder and at the same server.
            start.Environment["TELVELIO_HOME"] = Android.App.Host.DataFolder;
            start.Environment["TELVELIO_API"] = w.Address;
            using (var launcher = System.Diagnostics.Process.Start(start))
            {
                var output = new List<string>();
                // Output arrives on another thread, so the list is locked; a null line is stored
                // as empty.
                launcher.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data ?? ""); };
                launcher.BeginOutputReadLine();
                launcher.BeginErrorReadLine();
                // The last line showing the text, once a printed screen shows it.
                string Shown(string text)
                {
                    // Only lines printed after this call count, so an earlier screen cannot
                    // satisfy the wait.
                    int from = output.Count;
                    string shown = null;
                    // Asks for a screen up to 50 times, 200 ms apart, which is about ten seconds
                    // in all.
                    for (int i = 0; i < 50 && shown == null; i++, System.Threading.Thread.Sleep(200))
                    {
                        launcher.StandardInput.WriteLine("screen");
                        lock (output)
                            shown = output.Skip(from).LastOrDefault(l => l.Contains(text));
                    }
                    return shown ?? throw new Xunit.Sdk.XunitException("not shown: " + text);
                }
                // The tap command takes the first space-separated word of the shown line.
                void Tap(string text) => launcher.StandardInput.WriteLine("tap " + Shown(text).Split(' ')[0]);
                launcher.StandardInput.WriteLine("menu");
                Tap(" tap: Tickers");
                Tap(" tap: Write message");
                Tap(" tap: Transparent.png");
                // The picker asks for a path, and the text file is given in place of an image.
                Shown("answer with: file PATH");
                launcher.StandardInput.WriteLine("file " + notes);
                Assert.True(launcher.WaitForExit(30000));
                // The process must exit within 30 seconds with a nonzero code.
                Assert.NotEqual(0, launcher.ExitCode);
            }
            // The crash dump is read from the cache storage root.
            Assert.Contains("NullReferenceException", File.ReadAllText(Path.Combine(IO.Storage.CacheStorage.RootPath, "crashdump.txt")));
        }

        [Fact]
        public void T6_FavouritesPageFollowsTheStar()
        {
            w.Write("Keep this");
            // Stars the message, after which it appears on the Favourites page.
            w.Icon("e90c");
            w.Go("Favourites");
            w.Wait(() => w.Find<ViewCell>("Keep this") != null);
            w.Go("Timeline");
            // Unstarring removes it from Favourites again.
            w.Icon("e90b");
            w.Go("Favourites");
            w.Wait(() => w.Find<ViewCell>("Keep this") == null);
        }

        [Fact]
        public void T6_AFavouriteListOfAChangedTickerKeepsAllItsMessages()
        {
            const long tickerId = 987654;
            // The app knows the ticker at revision 2, while the stored favourite file still holds
            // revision 1.
            TickerManager.AddTicker(new RPCTicker { TickerId = tickerId, Revision = 2, Name = "Harbour", Feeds = new List<RPCFeed>() });
            var file = FavouriteManager.GetTickerFile(tickerId);
            file.Item.Ticker = new RPCTicker { TickerId = tickerId, Revision = 1, Name = "Harbour", Feeds = new List<RPCFeed>() };
            for (int i = 1; i <= 7; i++)
                file.Item.AddMessage(new RPCMessage { MessageId = i, TickerId = tickerId, Message = "Ferry " + i });
            file.Save();
            try
            {
                // Loading the favourites meets the older revision; the file read back afterwards
                // must still hold all seven messages.
                var load = FavouriteManager.LoadFavouriteListItems();
                w.Wait(() => load.IsCompleted);

                var back = FavouriteManager.GetTickerFile(tickerId);
                back.Load();
                Assert.Equal(7, back.Item.MessagesEnum.Count());
            }
            finally
            {
                // Deleted in every case, so the fixed ticker id leaves no file behind for other
                // tests.
                file.Delete();
            }
        }

        [Fact]
        public void T6_AFavouriteReadForItsLatestMessagesLeavesWhatFollowsIntact()
        {
            var item = new FavouriteListItem();
            for (int i = 1; i <= 7; i++)
                item.AddMessage(new RPCMessage { MessageId = i });
            var memory = new MemoryStream();
            // Writes the item and then a marker value after it, to check that reading stops
            // exactly at the item's end.
            using (var writer = new telvelio.shared.PackWriter(2, memory, System.Text.Encoding.UTF8, true))
            {
                writer.WriteEx(item);
                writer.Write(99L);
            }
            memory.Position = 0;
            // Static switch for reading only the latest messages; reset in finally so that other
            // reads see all of them.
            FavouriteListItem.LatestOnly = true;
            try
            {
                using (var reader = new telvelio.shared.PackReader(memory))
                {
                    var back = reader.ReadObjectEx<FavouriteListItem>();
                    // Of ids 1 to 7, the newest five come back newest first, while MessageCount
                    // still reports seven.
                    Assert.Equal(new long[] { 7, 6, 5, 4, 3 }, back.MessagesEnum.Select(m => m.MessageId));
                    Assert.Equal(7, back.MessageCount);
                    // The marker reads back, so the skipped messages were still consumed from the
                    // stream.
                    Assert.Equal(99L, reader.ReadInt64());
                }
            }
            finally
            {
                FavouriteListItem.LatestOnly = false;
            }
        }

        [Fact]
        public void T7_ShareTheMessageWithItsLink()
        {
            w.Write("Share me");
            w.Icon("e90e");
            // The shared text is the title, the ticker name and the message link, in that order.
            Assert.Contains(w.shown, l => l.StartsWith("share: Share me - Daily News - https://links.example/m/" + w.First.ExternalId));
        }

        [Fact]
        public void T8_DeletedMessageLeavesTheTimelineAfterItsReach()
        {
            w.Write("Oops");
            w.Icon("e912");
            w.Tap("Reach");
            // The reach page shows one view before the message is deleted.
            w.Wait(() => w.Find<Label>("Views: 1") != null);
            w.app.Phone.Back();
            w.Tap("Delete message");
            w.Answer("Yes");
            // After deletion the app returns to the timeline without the card.
            w.Wait(() => w.app.Page is TimeLinePage && w.Find<ViewCell>("Oops") == null);
        }

        [Fact]
        public void T8_AMessageDeletedFromASegmentNotLoadedYetStaysDeleted()
        {
            var ticker = new RPCTicker { TickerId = 5, Feeds = new List<RPCFeed>() };
            var newer = new RPCMessage { MessageId = 2, TickerId = 5, TimeKey = RPCMessage.TimeKeyNow };
            // One time-key step earlier than the newer message; each message gets its own segment
            // below.
            var older = new RPCMessage { MessageId = 1, TickerId = 5, TimeKey = RPCMessage.ChangeTimeKey(newer.TimeKey, -1) };
            var timeLine = Load(150);
            foreach (var message in new[] { newer, older })
            {
                var segment = TimeLineSegment.NewActiveSegment(message.TimeKey);
                segment.AddMessageItem(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Message, message, ticker));
                timeLine.Segments.Add(segment);
            }
            timeLine.Segments.Sort();
            timeLine.Save();
            // Unsubscribed so that this instance no longer handles deletion events, leaving them
            // to the next one loaded.
            PubSub.Unsubscribe<MessageDeletedEvent>(timeLine);

            // A limit of 0 stands for the case where segments are not loaded yet when the deletion
            // arrives.
            timeLine = Load(0);
            var deleted = PubSub.PublishAsync(new MessageDeletedEvent { Message = older });
            w.Wait(() => deleted.IsCompleted);
            PubSub.Unsubscribe<MessageDeletedEvent>(timeLine);

            timeLine = Load(150);
            PubSub.Unsubscribe<MessageDeletedEvent>(timeLine);
            // Reloaded with messages, only the newer one remains.
            Assert.Equal(new long[] { 2 }, timeLine.Segments.SelectMany(s => s.MessageItems).Select(i => i.Message.MessageId));
        }

        TimeLine Load(int messageLimit)
        {
            // Every call uses the same list file, so each load sees the save made before it.
            var load = TimeLine.LoadTimeLine("DeletedMessageSegments.lst", messageLimit);
            w.Wait(() => load.IsCompleted);
            return load.Result;
        }
    }
}
