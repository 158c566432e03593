/*
 * Builds the explore screen's Categories section and refreshes the page's content when it appears.
 * HighlightCreated adds a tappable header that opens the full category list, and a two-column grid
 * of six category labels that each open that category's overview page. OnAppearing schedules a
 * refresh on the main thread. The refresh runs only when the empty view is shown or more than five
 * minutes have passed since LastUpdate.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using telvelio.shared;
using telvelio.shared.RPC;
using telvelio.system;

namespace telvelio
{
    internal class ExplorePage : ExploreOverviewBasePage
    {
        #region Fields

        /// <summary>
        /// Starts at MinValue, so the first OnAppearing sees a gap of thousands of years and always
        /// runs Update.
        /// </summary>
        private DateTime LastUpdate = DateTime.MinValue;

        /// <summary>
        /// The order sets each grid position: index i goes to column i % 2 and row i / 2, so these
        /// six entries fill the three defined rows.
        /// </summary>
        private RPCTickerCategory[] mainCategories = {
            RPCTickerCategory.News,

            RPCTickerCategory.Sports,
            RPCTickerCategory.Entertainment,

            RPCTickerCategory.Gaming,
            RPCTickerCategory.Lifestyle,

            RPCTickerCategory.Technology
        };
        #endregion

        #region Constructor

        public ExplorePage() : base(RPCTickerCategory.Unknown, nameof(ExplorePage)) { RenewCancelationToken = true; }
        #endregion

        #region Overrides

        public override void HighlightCreated()
        {
            var categoriesSection = AddSection("Categories");

            var more = new ExtendedLabel
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = Tr.Get("ExplorePage.Views.More"),
                TextColor = Theme.BaseColor,
                FontSize = App.MicroTextSize,

                VerticalOptions = LayoutOptions.Center,
                FontFamily = App.DefaultFont()
            };

            // The tap is attached to the whole header, so tapping the section title, the More
            // label or the icon all push the categories page.
            var headerTap = new TapGestureRecognizer {
                Command = new Command(async (data) => {
                    await More(null);
                })
            };

            var icon = new tfIcon
            {
                Text = "\uE904", // ic_launch
                HorizontalOptions = LayoutOptions.End,
                TextColor = Theme.BaseColor,
                VerticalOptions = LayoutOptions.Center,
                FontSize = App.MicroTextSize,
                WidthRequest = App.MicroTextSize + 2
            };

            categoriesSection.Header.GestureRecognizers.Add(headerTap);
            categoriesSection.Header.Orientation = StackOrientation.Horizontal;
            categoriesSection.Header.Children.Add(more);
            categoriesSection.Header.Children.Add(icon);

            var grid = new Grid
            {
                Padding = new Thickness(5, 0, 5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,

                ColumnSpacing = 7,
                RowSpacing = 7,

                RowDefinitions = {
                    new RowDefinition { Height = 28 },
                    new RowDefinition { Height = 28 },
                    new RowDefinition { Height = 28 }
                },
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            for (int i = 0; i < mainCategories.Length; i++)
            {
                var item = mainCategories[i];
                // The translation key is built from the enum's string form, so each category is
                // looked up under its own Categories.* key.
                var text = Tr.Get("Categories." + EnumHelper.EnumToString(item));

                var label = new ExtendedLabel {
                    Text = text,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Theme.ArrowColor,
                    TextColor = Theme.BaseColor,
                    FontFamily = App.DefaultFont(),
                    FontSize = App.NormalTextSize
                };

                // Example: i = 5 (Technology) gives column 1, row 2, the last cell. A seventh
                // category would land in row 3, past the three 28-unit rows defined above.
                grid.Children.Add(label, i % 2, i / 2);

                ///// gesture

                var categoryTap = new TapGestureRecognizer {
                    Command = new Command<RPCTickerCategory>(async (RPCTickerCategory selected) => {
                        await Category(selected);
                    }),
                    CommandParameter = item
                };

                label.GestureRecognizers.Add(categoryTap);
            }

            // The spacer, grid and spacer are added after the header is finished and before
            // EndSection closes the section.
            AddSpacer(5);
            AddView(grid);
            AddSpacer(App.SpacerHeight);

            EndSection(categoriesSection, false);
        }

        /// <summary>
        /// The data argument is ignored; the header tap passes null.
        /// </summary>
        async Task More(object data) { 
            await Navigation.PushAsync(new ExploreCategoriesPage());
        }

        async Task Category(RPCTickerCategory category) 
        {
            await Navigation.PushAsync(new ExploreCategoryOverviewPage(category));
        }

        protected override void  OnAppearing()
        {
            base.OnAppearing();

            // list upadte

            Device.BeginInvokeOnMainThread(async () =>
            {
                var now = DateTime.UtcNow;
                var diff = now - LastUpdate;

                // LastUpdate is set before Update is awaited, so another appearance within five
                // minutes skips the refresh even while the first one is still running, unless the
                // empty view is shown. Example: appearing at minute 0 refreshes, at minute 4
                // skips, and at minute 6 refreshes again.
                if (empty.IsShown == true || diff.TotalMinutes > 5.0)
                {
                    LastUpdate = now;
                    await Update();
                }
            });
        }
        #endregion
    }

}
