/*
 * Binds each list item to a freshly built TickerExcerptView, stores that view back on the item,
 * and forwards appearing and disappearing to it.
 */
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
	class TickerExcerptViewCell : GenericViewCell<TickerExcerptViewItem>
	{
		public TickerExcerptViewCell() : base()
		{
		}

		TickerExcerptView tickerView;

		protected override void ItemChanged(TickerExcerptViewItem item)
		{
			// A null item clears the view and collapses the cell to zero height.
			if (item == null)
			{
				View = null;
				tickerView = null;
				this.Height = 0;
			}
			else
			{
				// A new view is built on every item change, and the cell height is taken from its
				// HeightRequest.
				tickerView = new TickerExcerptView(item.Ticker, 0, true);
				item.TickerExcerptView = tickerView;
				View = tickerView;
				this.Height = tickerView.HeightRequest;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (tickerView != null)
			{
				tickerView.OnAppearing();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			if (tickerView != null)
			{
				tickerView.OnDisppearing();
			}
		}
	}
}
