/*
 * Lists the user's personal tickers and opens an admin page for whichever one is tapped. The
 * constructor locks the page and sets up the list. InitalizeAsync then fills the list, or shows an
 * "Empty" frame when there is nothing to show, and unlocks the page. The admin page gets callbacks
 * that remove or refresh the matching row, so edits made there show up here on return.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using telvelio.shared.RPC;

namespace telvelio
{
    /// <summary>
    /// Holds the callbacks an admin page can call to report changes to a ticker. Here Events fills
    /// only Removed and Updated.
    /// </summary>
    class TickerAdminEvents
    {
        public Action<RPCTickerEx> Added;
        public Action<RPCTickerEx> Removed;
        public Action<RPCTickerEx> Updated;
    }

    class TickerListAdminPage : BaseContentPage
    {
        ListViewLayout<TickerViewItem, TickerViewCell> listViewLayout;

        public TickerListAdminPage() : base("TickerListAdmingPage")
        {
            listViewLayout = new ListViewLayout<TickerViewItem, TickerViewCell>(this, Absolute);
            listViewLayout.ListView.IsPullToRefreshEnabled = false;

            // This stays locked until InitalizeAsync finishes loading and calls UnlockPage.
            LockPage();

            listViewLayout.ItemSelected = async (TickerViewItem wrapper) => 
            {
                // The `as` cast gives null if the wrapped ticker is not an RPCTickerEx.
                RPCTickerEx ticker = wrapper.Ticker as RPCTickerEx;
                await Navigation.PushAsync(new TickerAdminPage(ticker, true, Events()));
            };

            done = true;
        }

        public override void ThemeChanged()
        {
            base.ThemeChanged();

            // The list layout is reset after the base theme handling has run.
            listViewLayout.Reset();
        }

        async protected override Task InitalizeAsync()
        {
            await base.InitalizeAsync();

            // The server's list, as co-workers' tickers come and go there; the saved one when it can't be reached.
            List<RPCTickerEx> list = await App.Instance.GetPersonalTickerList(true) ?? CoreInfo.GetPersonalTickerList();
            // The flag stays true when the list is null or has zero entries, and both cases lead
            // to the "Empty" frame.
            bool empty = true;
            List<TickerViewItem> items = new List<TickerViewItem>();
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    RPCTickerEx ticker = list[i];
                    items.Add(new TickerViewItem(ticker));
                    empty = false;
                }
            }

            if (!empty)
            {
                // All rows are added with a single AddRange call rather than one at a time.
                listViewLayout.Items.AddRange(items);
            }

            if (empty)
            {
                CenteredFrame centeredFrame = CreateCenteredFrame("Empty");
                centeredFrame.ShowCenteredFrame();
            }

            UnlockPage();
        }

        TickerAdminEvents Events()
        {
            TickerAdminEvents events = new TickerAdminEvents();
            events.Removed = Removed;
            events.Updated = Updated;
            return events;
        }

        /// <summary>
        /// Finds the first row whose TickerId matches and removes it; if nothing matches, nothing
        /// happens. The row is removed after the loop ends, because changing the collection inside
        /// the foreach would break the enumeration.
        /// </summary>
        void Removed(RPCTickerEx ticker)
        {
            TickerViewItem wrapperToRemove = null;
            foreach(TickerViewItem wrapper in listViewLayout.Items)
            {
                if(wrapper.Ticker.TickerId == ticker.TickerId)
                {
                    wrapperToRemove = wrapper;
                    break;
                }
            }
            if(wrapperToRemove != null)
            {
                listViewLayout.Items.Remove(wrapperToRemove);
            }
        }

        /// <summary>
        /// Matches rows by TickerId in the same way as Removed. It refreshes the row's view in
        /// place and skips rows that have no TickerView.
        /// </summary>
        void Updated(RPCTickerEx ticker)
        {
            TickerViewItem wrapperToUpdate = null;
            foreach (TickerViewItem wrapper in listViewLayout.Items)
            {
                if (wrapper.Ticker.TickerId == ticker.TickerId)
                {
                    wrapperToUpdate = wrapper;
                    break;
                }
            }
            if (wrapperToUpdate != null && wrapperToUpdate.TickerView != null)
            {
                wrapperToUpdate.TickerView.Update(ticker);
            }
        }
    }
}
