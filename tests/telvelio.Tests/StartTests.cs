using System;
using System.IO;
using Android.Content;
using telvelio.Droid;
using telvelio.shared;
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
                old.AddFavourite(7, 42, 1);
                Directory.CreateDirectory(Path.Combine(IO.Storage.DocumentStorage.RootPath, FavouriteManager.FavouritesFolder));
                using (var file = File.Create(Path.Combine(IO.Storage.DocumentStorage.RootPath, FavouriteManager.FavouritesFolder, "Favorites.lst")))
                using (var writer = new PackWriter(2, file))
                    writer.WriteEx(old);

                app.Restart();
                Assert.True(FavouriteManager.IsFavourite(42));
                app.Restart();
                Assert.True(FavouriteManager.IsFavourite(42));
            }
        }

        [Fact]
        public void ATextWithBracesIsGivenAsItIsWhenNoValuesArePassed()
        {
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

                app.Phone.Activity.PerformNewIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse("telvelio://?tickerid=42")));
                app.RunUntil(() => app.Page is TickerPage);

                Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
                Assert.IsType<TickerPage>(app.Page);
            }
        }
    }
}
