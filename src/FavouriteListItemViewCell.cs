/*
 * Builds the view for a favourite list cell. When the item has no ticker, it makes a placeholder
 * ticker wrapper from the first message's ticker id, or from id 0 when there are no messages. The
 * cell's height is taken from the view's calculated height.
 */
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    class FavouriteListItemViewCell : GenericViewCell<FavouriteListItem>
    {
        public FavouriteListItemViewCell()
        {
        }

        protected override void ItemChanged(FavouriteListItem item)
        {
            var ticker = item.Ticker;
            if(ticker == null)
            {
                var m = item.FirstMessage;
                if (m != null)
                {
                    ticker = new RPCTickerWrapper(m.TickerId);
                }
                else
                {
                    ticker = new RPCTickerWrapper(0);
                }
            }

            var tickerView = new FavouriteTickerView(ticker, item);
            View = tickerView;
            Height = tickerView.CalculatedHeight;
        }
    }
}
