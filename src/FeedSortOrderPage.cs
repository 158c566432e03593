/*
 * Lets the user reorder a ticker's feeds and save the new order. Initalize makes one OrderView row
 * per feed. Tapping a row's up or down icon swaps that row's feed with its neighbour's and marks
 * the page dirty. Rows themselves never move, so each row's Index stays equal to its position in
 * items. Save sends the feed ids in row order, and when a result comes back it notifies the events
 * object and leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace telvelio
{
    class FeedSortOrderPage : StackPage
    {
        /// <summary>
        /// One row on screen: it shows a feed's name and holds that feed, while Index keeps the
        /// fixed position the row was created at.
        /// </summary>
        class OrderView
        {
            public StackLayout Layout { get; private set; }

            public int Index { get; private set; }

            public shared.RPC.RPCFeedEx Feed { get; private set; }

            public OrderView(FeedSortOrderPage page, int index, bool last, shared.RPC.RPCFeedEx feed)
            {
                Feed = feed;
                Index = index;

                Layout = new StackLayout();
                Layout.HorizontalOptions = LayoutOptions.FillAndExpand;
                Layout.HeightRequest = 50;
                var stack = new StackLayout();

                stack.Spacing = 0;
                stack.Padding = new Thickness(20, 0, 10, 0);
                stack.VerticalOptions = LayoutOptions.CenterAndExpand;
                stack.Orientation = StackOrientation.Horizontal;

                Text = new ExtendedLabel();
                Text.TextColor = Theme.TextColor;
                Text.FontSize = App.TextButtonSize;
                Text.VerticalOptions = LayoutOptions.Center;
                Text.Text = feed.Name;

                var up = new tfIcon()
                {
                    Text = "\xE903",
                    TextColor = Theme.TextColor,
                }.SetSizeRequest(30)
                    .With(i => i.VerticalOptions = LayoutOptions.Center);
                // EndAndExpand on the up icon takes the spare width, pushing up, the 15-unit
                // spacer and down to the right of the name.
                up.HorizontalOptions = LayoutOptions.EndAndExpand;

                var down = new tfIcon()
                {
                    Text = "\xE900",
                    TextColor = Theme.TextColor,
                }.SetSizeRequest(30)
                 .With(i => i.VerticalOptions = LayoutOptions.Center);
                down.HorizontalOptions = LayoutOptions.End;

                var spacer = new Spacer(15)
                {
                    HorizontalOptions = LayoutOptions.End
                };

                stack.Children.Add(Text);
                stack.Children.Add(up);
                stack.Children.Add(spacer);
                stack.Children.Add(down);

                Layout.Children.Add(stack);

                // The first row gets no up icon text and no tap handler, and the last row likewise
                // no down, so MoveUp and MoveDown never index past either end of items.
                if (index == 0)
                    up.Text = null;
                else
                    up.GestureRecognizers.Add(new TapGestureRecognizer().With(r => r.Tapped += (s, e) => page.MoveUp(Self)));

                if (last)
                    down.Text = null;
                else
                    down.GestureRecognizers.Add(new TapGestureRecognizer().With(r => r.Tapped += (s, e) => page.MoveDown(Self)));

            }

            private OrderView Self => this;

            /// <summary>
            /// Swaps feeds and displayed names with another row, reading item's feed first so it is
            /// not lost when item is overwritten; rows showing A and B end up showing B and A.
            /// </summary>
            public void Switch(OrderView item)
            {
                var feed = item.Feed;
                item.Text.Text = Feed.Name;
                item.Feed = Feed;

                Text.Text = feed.Name;
                Feed = feed;
            }

            private Label Text;
        }

        shared.RPC.RPCTickerEx ticker;
        TickerAdminEvents events;

        List<OrderView> items = new List<OrderView>();
        bool dirty = false;

        public FeedSortOrderPage(shared.RPC.RPCTickerEx ticker, TickerAdminEvents events) : base("FeedEditOrderPage", true)
        {
            this.ticker = ticker;
            this.events = events;

            AddSpacer(App.SpacerHeight);
        }

        /// <summary>
        /// Index minus one is the row above; the first row has no up handler, so this is not
        /// reached with Index 0.
        /// </summary>
        void MoveUp(OrderView item)
        {
            var other = items[item.Index - 1];
            item.Switch(other);
            dirty = true;
        }

        void MoveDown(OrderView item)
        {
            var other = items[item.Index + 1];
            item.Switch(other);
            dirty = true;
        }

        async Task Save()
        {
            // An unchanged order sends nothing and leaves the page open.
            if (dirty)
            {
                // Ids are collected in row order, which after the swaps is the new feed order.
                var list = new List<long>();

                foreach (var item in items)
                    list.Add(item.Feed.FeedId);

                var user = CoreInfo.GetUser();
                var session = CoreInfo.GetUserSession();


                LockPage(true);

                var request = new shared.RPC.RPCFeedUpdateOrderRequest();
                request.UserId = user.UserId;
                request.Session = session;
                request.TickerId = ticker.TickerId;
                request.Order = list;

                var response = await Post<shared.RPC.RPCFeedUpdateOrderResponse>(request, true, false);

                UnlockPage();

                // A null result keeps the user on the page, unlocked, with the reordering still
                // shown.
                if (response.Result != null)
                {
                    if (events != null)
                        events.Updated(response.Result);

                    await Navigation.PopAsync();
                }

            }
        }

        protected override void Initalize()
        {
            var section = AddSection("Section");

            var feeds = ticker.FeedsEx;

            // With three feeds, rows get indices 0, 1 and 2, and only row 2 is flagged as last;
            // each row is followed by a ruler.
            for (int i = 0; i < feeds.Count; i++)
            {
                var feed = feeds[i];

                var item = new OrderView(this, i, i == feeds.Count - 1, feed);
                items.Add(item);

                AddView(item.Layout);
                AddView(new Ruler());
            }

            EndSection(section);

            AddSpacer(5);

            AddSubmitButton("Save", Save);
        }
    }
}
