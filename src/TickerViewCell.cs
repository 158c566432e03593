/*
 * Binds each list item to a freshly built shortened ticker view, stores it on the item, and
 * forwards appearing and disappearing to it.
 */
using Xamarin.Forms;
using telvelio.shared.RPC;

namespace telvelio
{
	class TickerViewCell : GenericViewCell<TickerViewItem>
	{
		public TickerViewCell() : base()
		{
		}

		TickerView tickerView;

		protected override void ItemChanged(TickerViewItem item)
		{
			// A null item clears the view and collapses the cell to zero height.
			if (item == null)
			{
				this.View = null;
				tickerView = null;
				this.Height = 0;
			}
			else
			{
				tickerView = new ShortendTickerView(item.Ticker, true);
				item.TickerView = tickerView;
				this.View = tickerView;
				// The height comes from the view's CalculatedHeight, not from HeightRequest.
				this.Height = tickerView.CalculatedHeight;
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
