/*
 * Provides a search page that asks the server for tickers matching the typed text, optionally
 * limited to one category. Pressing the search button locks the page and posts an
 * RPCExploreSearchTickerRequestV2 with the query, the category and the adult-content setting. It
 * then either shows the "Empty" frame or fills the list with TickerExcerptViewItem wrappers, and
 * unlocks the page. Selecting a row opens the TickerPage for that ticker, and whenever the page
 * appears with an empty list the search bar takes focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    internal class ExtendedSearchBar : SearchBar
    {
        public ExtendedSearchBar()
        {
        }
    }

    class ExploreSearchPage : BaseContentPage
    {
        CenteredFrame empty;
        ExtendedSearchBar searchBar;
        ListViewLayout<TickerExcerptViewItem, TickerExcerptViewCell> listViewLayout;

        public ExploreSearchPage(RPCTickerCategory category) : base("ExploreSearchPage")
        {
            // On iOS a close toolbar item is added that pops the modal stack. Its text and icon
            // are each null when the matching App toolbar flag is off.
            if (Device.OS == TargetPlatform.iOS)
            {
                SkipiOSInset = true;

                string text = App.ShowToolbarText ? Tr.Get("Common.Close") : null;
                string icon = App.ShowToolbarIcon ? "icons/ic_close.png" : null;
                ToolbarItems.Add(new ToolbarItem(text, icon, async () =>
                {
                    await Navigation.PopModalAsync();
                }, ToolbarItemOrder.Default, 0));
            }
            listViewLayout = new ListViewLayout<TickerExcerptViewItem, TickerExcerptViewCell>(this, null, false);

            searchBar = new ExtendedSearchBar();
            searchBar.SearchButtonPressed += async (sender, e) =>
            {
                // The empty notice is hidden before the request so an earlier "no results" state
                // does not linger during the new search.
                empty.ShowCenteredFrame(false);
                LockPage(true);

                RPCExploreSearchTickerRequestV2 request = new RPCExploreSearchTickerRequestV2();
                request.Device = CoreInfo.GetDevice();
                request.Query = searchBar.Text;
                request.Category = category;
                request.IncludeAdultContent = CoreInfo.Settings.ShowAdultContent;

                RPCExploreSearchTickerResponse response = await Post<RPCExploreSearchTickerResponse>(request);

                // count stays 0 when there is no result or the list is null, so both cases fall
                // into the empty branch below.
                int count = 0;
                if (response.HasResult())
                {
                    List<RPCTicker> tickers = response.Result.List;
                    if (tickers != null)
                    {
                        count = tickers.Count;
                    }
                }

                if (count <= 0)
                {
                    // Old results are cleared in both branches, so a new search never mixes with
                    // the previous one.
                    listViewLayout.Items.Clear();

                    empty.ShowCenteredFrame(true);
                }
                else
                {
                    listViewLayout.Items.Clear();

                    // The list is known to be non-null here because count is positive.
                    List<RPCTicker> list = response.Result.List;
                    List<TickerExcerptViewItem> wraps = new List<TickerExcerptViewItem>();
                    for (int a = 0; a < list.Count; a++)
                    {
                        wraps.Add(new TickerExcerptViewItem(list[a]));
                    }

                    listViewLayout.Items.AddRange(wraps);
                }

                UnlockPage();
            };

            searchBar.Placeholder = Tr.Get("ExploreSearchPage.Search");
            searchBar.CancelButtonColor = Theme.BaseColor;
            searchBar.BackgroundColor = Theme.BackgroundColor;

            listViewLayout.ListView.IsPullToRefreshEnabled = false;
            listViewLayout.ItemSelected = ItemClicked;

            empty = CreateCenteredFrame("Empty");
            AbsoluteLayout.SetLayoutBounds(empty, new Rectangle(0.5, 0.2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            if (category != RPCTickerCategory.None)
            {
                // For a real category, the translated category name is put in front of the title
                // the base class set, giving "<category> - <title>".
                Title = Tr.Get("Categories." + category.EnumToString()) + " - " + Title;
            }

            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(searchBar);
            stackLayout.Children.Add(listViewLayout.ListView);
            SetRootContent(stackLayout);

            // done
            done = true;
        }

        private async Task ItemClicked(TickerExcerptViewItem wrapper)
        {
            RPCTicker ticker = wrapper.Ticker;
            await Navigation.PushAsync(new TickerPage(ticker.TickerId));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Focus is requested only while no results are listed, so returning from a ticker to
            // existing results leaves the search bar alone.
            if (listViewLayout.Items.Count <= 0)
            {
                searchBar.Focus();
            }
        }
    }
}
