using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace telvelio
{
    internal class SubscribedTickersPage : TickerListPageBase2
    {
        public SubscribedTickersPage() : base()
        {
        }

        /// <summary>
        /// Wraps each subscription's ticker in a view item, keeping the by-name order that
        /// GetSubscriptons gives; no subscriptions give an empty list.
        /// </summary>
        protected async override Task<List<TickerExcerptViewItem>> GetTickers()
        {
            var subscribedTickers = await TickerManager.GetSubscriptons();
            var items = new List<TickerExcerptViewItem>();

            for (int i = 0; i < subscribedTickers.Count; i++)
            {
                var tickerInfo = subscribedTickers[i];
                items.Add(new TickerExcerptViewItem(tickerInfo.Ticker));
            }

            return items;
        }
    }
}
