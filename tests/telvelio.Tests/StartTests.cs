/*
 * Covers start-up: the page layout, first-run registration, what survives a restart, moving old
 * favourites, a translation used without arguments, and a deep link arriving while a modal is
 * open. StartTests starts a server for each test, and each test starts its own app in a using
 * block so it is disposed at the end. SystemTests stands apart from the server and the collection.
 * It checks JSON loading, RSA decryption from a stream that returns short reads, and how the error
 * log recovers.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using telvelio.Droid;
using telvelio.shared;
using telvelio.system;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    [Collection("Resolver")]
    public class StartTests : IDisposable
    {
        readonly telvelio.server.Server server = new telvelio.server.Server();
        readonly string address = AppHost.FreeAddress();

        public StartTests()
        {
            server.Start(address);
        }

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void AppComesUpAsTheSideMenuAroundTheTimeline()
        {
            // Started at a fresh address where no server listens, because only the page structure
            // is checked.
            using (var app = AppHost.Start(AppHost.FreeAddress()))
            {
                var main = Assert.IsType<ExtendedMasterDetailPage>(Application.Current.MainPage);
                Assert.IsType<AndroidMenuPage>(main.Master);
                Assert.IsType<TimeLinePage>(((NavigationPage)main.Detail).RootPage);
                Assert.Same(MainActivity.Instance, app.Phone.Activity);
            }
        }

        [Fact]
        public void FirstRunRegistersTheDeviceAndNextMakesTheAppReady()
        {
            using (var app = AppHost.Start(address))
            {
                Assert.IsType<WelcomePage>(app.Page);
                app.FinishWelcome();

                Assert.IsType<TimeLinePage>(app.Page);
                // Finishing the welcome page is what registers the device.
                Assert.True(CoreInfo.IsRegistered);
                app.Menu("Explore");
                Assert.True(app.RunUntil(() => app.Page is ExplorePage));
            }
        }

        [Fact]
        public void WhatTheAppSavedIsThereAfterARestart()
        {
            using (var app = AppHost.Start(address))
            {
                app.FinishWelcome();
                long device = CoreInfo.GetDevice().DeviceId;

                // Restart keeps the app's storage, so the device id saved before must come back
                // unchanged.
                app.Restart();

                Assert.IsType<TimeLinePage>(app.Page);
                Assert.True(CoreInfo.Settings.AppReady);
                Assert.Equal(device, CoreInfo.GetDevice().DeviceId);
            }
        }

        [Fact]
        public void FavouritesOfTheOldListStayAfterTheirMoveAndARestart()
        {
            using (var app = AppHost.Start(address))
            {
                app.FinishWelcome();
                var old = new Social();
                // The favourite added here has 42 as its second argument, the value checked after
                // the restarts.
                old.AddFavourite(7, 42, 1);
                // The old list is written into the favourites folder under the document storage
                // root, where the app looks when it starts.
                Directory.CreateDirectory(Path.Combine(IO.Storage.DocumentStorage.RootPath, FavouriteManager.FavouritesFolder));
                using (var file = File.Create(Path.Combine(IO.Storage.DocumentStorage.RootPath, FavouriteManager.FavouritesFolder, "Favorites.lst")))
                using (var writer = new PackWriter(2, file))
                    writer.WriteEx(old);

                // The first restart moves the old list, and the second proves the moved favourite
                // was saved rather than only held in memory.
                app.Restart();
                Assert.True(FavouriteManager.IsFavourite(42));
                app.Restart();
                Assert.True(FavouriteManager.IsFavourite(42));
            }
        }

        [Fact]
        public void ATextWithBracesIsGivenAsItIsWhenNoValuesArePassed()
        {
            // With no values passed, the braces are kept exactly as written instead of being
            // formatted.
            Assert.Equal("{0} more", new Translation("en", "en").Get("FavouritesPage.More"));
        }

        [Fact]
        public void ALinkTappedWhileAModalIsOpenClosesItAndOpensTheTicker()
        {
            using (var app = AppHost.Start(address))
            {
                app.FinishWelcome();
                app.Menu("Tickers");
                Assert.True(app.RunUntil(() => app.Find<View>("Show welcome screen") != null));
                app.Tap(app.Find<View>("Show welcome screen"));
                Assert.True(app.RunUntil(() => app.Page is WelcomePage));

                // Sends a view intent for a ticker link, as the system would when such a link is
                // tapped, while the welcome modal is showing.
                app.Phone.Activity.PerformNewIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse("telvelio://?tickerid=42")));
                app.RunUntil(() => app.Page is TickerPage);

                // An empty modal stack shows that the welcome modal was closed before the ticker
                // page opened.
                Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
                Assert.IsType<TickerPage>(app.Page);
            }
        }
    }

    /// <summary>
    /// The system helpers the app starts on: its JSON files, its cipher and its log.
    /// </summary>
    public class SystemTests
    {
        /// <summary>
        /// A stream that hands out at most 100 bytes a read, as a network stream may.
        /// </summary>
        class PartStream : MemoryStream
        {
            public PartStream(byte[] data) : base(data) { }

            /// <summary>
            /// Both Read overloads cap every call at 100 bytes, so a reader that expects a whole
            /// block from one call gets less.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 100));

            public override int Read(Span<byte> buffer) => base.Read(buffer.Slice(0, Math.Min(buffer.Length, 100)));
        }

        [Fact]
        public void AJsonFileOpenElsewhereStillLoads()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "{\"a\":\"b\"}");
            // The file is held open with read-write sharing while it loads, so the loader must
            // open it in a way that allows sharing.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                Assert.Equal("b", (string)JsonLoader.FromFile(file)?.RootObject["a"]);
            File.Delete(file);
        }

        [Fact]
        public void RsaBlocksReadInPartsDecrypt()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                // 200 bytes need more than one 1024-bit RSA block, and each encrypted block is
                // longer than the 100 bytes one read returns.
                var data = Encoding.UTF8.GetBytes(new string('x', 200));
                var encrypted = Encryption.EncryptRSA(data, rsa.ToXmlString(false));

                // ToXmlString(true) includes the private key parameters that decryption needs.
                var back = Encryption.DecryptRSA(new PartStream(encrypted), encrypted.Length, rsa.ToXmlString(true));

                Assert.Equal(data, back?.ToArray());
            }
        }

        [Fact]
        public async Task TheLogGoesOnAfterItsDaysFolderCouldNotBeMade()
        {
            var root = Path.Combine(Path.GetTempPath(), "telvelio-log-" + Guid.NewGuid().ToString("N"));
            // The day folder is named after today's UTC date, and a file placed at that path stops
            // the folder from being created.
            var day = Path.Combine(root, "log", "raw", DateTime.UtcNow.ToString("yyyyMMdd"));
            Directory.CreateDirectory(Path.GetDirectoryName(day));
            File.WriteAllText(day, "in the way");
            // Logs into the root with the name "test", which becomes the subfolder expected under
            // the day folder.
            EH.Init(root, "test");

            EH.Handle(new IOException("first"), typeof(SystemTests));
            // The log is written every ten seconds; the first write meets the file in the way.
            await Task.Delay(TimeSpan.FromSeconds(12));
            // Once the blocking file is gone, the next error must make the log create its folder
            // after all.
            File.Delete(day);
            EH.Handle(new IOException("second"), typeof(SystemTests));
            var folder = Path.Combine(day, "test");
            // Polls for up to 150 × 100 ms, that is 15 seconds.
            for (var i = 0; i < 150 && !Directory.Exists(folder); i++)
                await Task.Delay(100);

            Assert.True(Directory.Exists(folder));
            // Cleanup failures are swallowed so they can't fail the test.
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
