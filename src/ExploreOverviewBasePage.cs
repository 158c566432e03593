/*
 * Displays the explore overview for one ticker category, fetched from the server and laid out as
 * titled sections of ticker rows. Each call to Update posts a request, then matches server
 * sections to existing page sections by heading, builds any section not yet present and reuses
 * existing rows in place. Only the first Update locks the page while the request runs. A centered
 * "Empty" frame is shown whenever no section has had tickers. Subclasses can override
 * HighlightCreated, which runs once, the first time a "based on your views" section with tickers
 * is processed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    internal abstract class ExploreOverviewBasePage : StackPage
    {
        private RPCTickerCategory category;
        protected CenteredFrame empty;
        /// <summary>
        /// Starts true and is cleared after HighlightCreated runs, so the hook fires at most once
        /// per page instance.
        /// </summary>
        private bool callHighlightCreated;
        /// <summary>
        /// Only ever set to true, so once any section has had tickers, the empty frame stays hidden
        /// on later updates.
        /// </summary>
        private bool hasTickers;
        /// <summary>
        /// Marks the first Update, the only one that locks and unlocks the page.
        /// </summary>
        private bool firstRun;

        public ExploreOverviewBasePage(RPCTickerCategory category, string name) : base(name, true)
        {
            this.category = category;
            this.callHighlightCreated = true;
            this.firstRun = true;

            // Initialize Toolbar items
            string text = App.ShowToolbarText ? Tr.Get("ExploreSearchPage.Title") : null;
            string icon = App.ShowToolbarIcon ? "icons/ic_search.png" : null;
            // On iOS the search page is pushed modally through the app instance; on other
            // platforms it goes onto this page's navigation stack. The page's category is passed
            // in either way.
            var item = new ToolbarItem(text, icon, async () =>
            {
                if (Device.OS == TargetPlatform.iOS)
                {
                    await App.Instance.PushModal(new ExploreSearchPage(this.category));
                }
                else
                {
                    await this.Navigation.PushAsync(new ExploreSearchPage(this.category));
                }
            });

            this.ToolbarItems.Add(item);

            // Empty
            this.empty = this.CreateCenteredFrame("Empty");

            // Empty space
            AddSpacer(App.SpacerHeight);
        }

        /// <summary>
        /// Opens the full ticker list for one section within this page's category.
        /// </summary>
        private async Task MoreTickers(RPCExploreSection section)
        {
            await this.Navigation.PushAsync(new ExploreTickerListPage(this.category, section));
        }

        /// <summary>
        /// Opens the ticker page for the ticker's id and revision.
        /// </summary>
        private async Task Ticker(RPCTicker ticker)
        {
            await TickerManager.OpenTickerPage(ticker.TickerId, ticker.Revision, this);
        }

        /// <summary>
        /// Falls back to the raw heading when no translation exists, so a heading "Trending" with
        /// no "ExploreSections.Trending" entry is shown as "Trending".
        /// </summary>
        public static string GetSectionName(RPCExploreSection section)
        {
            // Translate the content
            string sectionName = Tr.Get($"ExploreSections.{section.Heading}", out bool success);

            if (!success)
            {
                sectionName = section.Heading;
            }

            return sectionName;
        }

        /// <summary>
        /// No-op hook for subclasses, called from Update at most once.
        /// </summary>
        public virtual void HighlightCreated()
        {

        }

        protected async Task Update()
        {
            if (this.firstRun)
            {
                this.LockPage(true);
            }

            await Task.Delay(500);
            this.Loading = true;

            // Get popular tickers
            var request = new RPCExploreOverviewRequestV3()
            {
                Device = CoreInfo.GetDevice(),
                Category = this.category,
                CountryCode = App.RegionCode(),
                LanguageCode = App.LanguageCode
            };

            // A null Result skips all layout changes, but the empty frame is still updated below.
            var response = await this.Post<RPCExploreOverviewResponse>(request, false);

            // Matches the lock taken above, so a locked page is always unlocked once the response
            // returns.
            if (this.firstRun)
            {
                this.UnlockPage();
            }

            this.Loading = false;
            this.firstRun = false;

            var overview = response.Result;

            if (overview != null)
            {
                TapGestureRecognizer tapRecognizer = null;

                // Sections with no tickers are skipped, and sections already on the page are never
                // removed here.
                foreach (var section in overview.Sections)
                {
                    if (section.TopTickers.Count > 0)
                    {
                        this.hasTickers = true;

                        // Section
                        ExploreSection sect = this.GetSection(section.Heading) as ExploreSection;

                        if (sect == null)
                        {
                            sect = this.AddSection(section.Heading, new ExploreSection()) as ExploreSection;
                            sect.HeaderText.Text = GetSectionName(section);
                            sect.Header.Orientation = StackOrientation.Horizontal;

                            // Only sections other than "based on your views" get the "More" label,
                            // the arrow and a header tap that opens their full list. The tap
                            // passes the section object from the response that first built the
                            // header.
                            if (section.SectionType != RPCExploreSectionType.BasedOnYourViews)
                            {
                                var more = new ExtendedLabel()
                                {
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    Text = Tr.Get("ExplorePage.Views.More"),
                                    TextColor = Theme.BaseColor,
                                    FontSize = App.MicroTextSize,
                                    VerticalOptions = LayoutOptions.Center,
                                    FontFamily = App.DefaultFont()
                                };

                                tapRecognizer = new TapGestureRecognizer
                                {
                                    Command = new Command<RPCExploreSection>(async (tappedSection) =>
                                    {
                                        await this.MoreTickers(tappedSection);
                                    }),
                                    CommandParameter = section
                                };

                                tfIcon arrowIcon = new tfIcon
                                {
                                    Text = "\uE904",
                                    HorizontalOptions = LayoutOptions.End,
                                    TextColor = Theme.BaseColor,
                                    VerticalOptions = LayoutOptions.Center,
                                    FontSize = App.MicroTextSize,
                                    WidthRequest = (App.MicroTextSize) + 2
                                };

                                sect.Header.Children.Add(more);
                                sect.Header.Children.Add(arrowIcon);
                                sect.Header.GestureRecognizers.Add(tapRecognizer);
                            }

                            // Rows live in their own stack, added right after the header and
                            // followed by a 5 unit spacer before the section is closed.
                            sect.TickerList = new StackLayout
                            {
                                Spacing = 0,
                                Padding = new Thickness(0)
                            };
                            
                            this.AddView(sect.TickerList);
                            this.AddSpacer(5);
                            this.EndSection(sect);
                        }

                        var children = sect.TickerList.Children;
                        // Reconciles rows by index. With 5 existing rows and 3 tickers, rows 0 to
                        // 2 are updated and the loop below removes 2. With 5 rows and 7 tickers, 5
                        // are updated and 2 are added.
                        for (int i = 0; i < section.TopTickers.Count; i++)
                        {
                            // New entry
                            if (children.Count == i)
                            {
                                var view = new TickerExcerptView(section.TopTickers[i], 2 * AppConstants.Margin);

                                children.Add(view);

                                // The command reads the view's current Ticker, so a row refreshed
                                // through Update opens the newer ticker.
                                tapRecognizer = new TapGestureRecognizer
                                {
                                    Command = new Command<TickerExcerptView>(async (tappedView) =>
                                    {
                                        var ticker = tappedView.Ticker;
                                        await TickerManager.OpenTickerPage(ticker.TickerId, ticker.Revision, this);
                                    }),
                                    CommandParameter = view
                                };
                                view.GestureRecognizers.Add(tapRecognizer);
                            }
                            else
                            {
                                (children[i] as TickerExcerptView).Update(section.TopTickers[i]);
                            }
                        }
                        // Drops rows beyond the new ticker count, clearing their gesture
                        // recognizers before removal.
                        while (children.Count > 0 && children.Count > section.TopTickers.Count)
                        {
                            var last = children.Last();
                            last.GestureRecognizers.Clear();
                            children.Remove(last);
                        }

                        // The callHighlightCreated check limits the hook to the first such section
                        // across all updates.
                        if (section.SectionType == RPCExploreSectionType.BasedOnYourViews && this.callHighlightCreated)
                        {
                            this.HighlightCreated();

                            this.callHighlightCreated = false;
                        }
                    }
                }
            }

            this.empty.ShowCenteredFrame(!this.hasTickers);
        }

        /// <summary>
        /// A section that also holds the stack of ticker rows, so later updates can find those rows
        /// again.
        /// </summary>
        private class ExploreSection : Section
        {
            public StackLayout TickerList;
        }
    }
}
