using telvelio.Droid;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    [Collection("Resolver")]
    public class StartTests
    {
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
    }
}
