/*
 * Tests the Explore, search and Trend screens against tickers and messages seeded through the
 * Tickers helper before the app boots, with views recorded once the app is running. Each test
 * disposes the app before the helper.
 */
using System.Linq;
using telvelio.shared.RPC;
using Xamarin.Forms;
using Xunit;

namespace telvelio.Tests
{
    [Collection("Resolver")]
    public class ExploreTests
    {
        [Fact]
        public void ExploreSectionsOpenAndAViewBringsTheCategoriesToACategorySearch()
        {
            using (var tickers = new Tickers())
            {
                var harbour = tickers.Ticker("Harbour news", RPCTickerCategory.Travel, "Ferries");
                tickers.Ticker("Alpine news", RPCTickerCategory.Travel, "Passes");
                tickers.Message(harbour, "Ferry delayed");
                using (var app = tickers.Boot())
                {
                    // Recorded after Boot, since the view is credited to the device that
                    // CoreInfo.GetDevice returns.
                    tickers.View(CoreInfo.GetDevice(), harbour);
                    TickerTests.Open(app, "Explore", "Categories");
                    app.Tap(app.Find<View>("Highlights"));
                    // The viewed ticker is expected in the list that Highlights opens.
                    Assert.True(app.RunUntil(() => app.Page is ExploreTickerListPage && app.Find<Cell>("Harbour news") != null));
                    app.Phone.Back();

                    TickerTests.Tap(app, "Categories", "Travel");
                    TickerTests.Tap(app, "Travel", "Alpine news");
                    Assert.IsType<ExploreCategoryOverviewPage>(app.Page);
                    // The toolbar item at index 1 opens the search; "news" matches both ticker
                    // names, so exactly two cells are expected.
                    app.Phone.Toolbar(1);
                    app.Type(app.Find<SearchBar>(""), "news");
                    Assert.True(app.RunUntil(() => app.Phone.Items().Count(i => i.Element is Cell) == 2));
                }
            }
        }

        [Fact]
        public void EmptySearchFindsNothingAndANameFindsItsTicker()
        {
            using (var tickers = new Tickers())
            {
                tickers.Ticker("Harbour news", RPCTickerCategory.Travel, "Ferries");
                using (var app = tickers.Boot())
                {
                    TickerTests.Open(app, "Explore", "Harbour news");
                    app.Phone.Toolbar(1);
                    // An empty query shows the no-results label.
                    app.Type(app.Find<SearchBar>(""), "");
                    Assert.NotNull(app.Find<Label>("No tickers found"));
                    // A lowercase prefix of the name must still find the ticker.
                    app.Type(app.Find<SearchBar>(""), "harb");
                    Assert.True(app.RunUntil(() => app.Find<Cell>("Harbour news") != null));
                }
            }
        }

        [Fact]
        public void TrendingPutsTheMostViewedMessageFirstWithAnEmptyAdRowAndARowOpensItsMessage()
        {
            using (var tickers = new Tickers())
            {
                var harbour = tickers.Ticker("Harbour news", RPCTickerCategory.Travel, "Ferries");
                var alpine = tickers.Ticker("Alpine news", RPCTickerCategory.Travel, "Passes");
                tickers.Message(harbour, "Ferry delayed");
                tickers.Message(alpine, "Pass open");
                using (var app = tickers.Boot())
                {
                    // Harbour news is viewed once and Alpine news twice, so "Pass open" must rank
                    // above "Ferry delayed".
                    tickers.View(CoreInfo.GetDevice(), harbour);
                    tickers.View(CoreInfo.GetDevice(), alpine);
                    tickers.View(CoreInfo.GetDevice(), alpine);
                    TickerTests.Open(app, "Trend", "Pass open");
                    var rows = app.Phone.Items().Where(i => i.Kind == "row").Select(i => i.Text).ToList();
                    // Two message rows and one more, the empty ad row that the test name speaks
                    // of.
                    Assert.Equal(3, rows.Count);
                    Assert.Contains("Pass open", rows[0]);
                    Assert.Contains("Ferry delayed", rows[1]);
                    app.Tap(app.Find<View>("Pass open"));
                    Assert.True(app.RunUntil(() => app.Page is MessagePage && app.Find<Label>("Pass open") != null), app.Phone.Screen());
                }
            }
        }
    }
}
