/*
 * Holds a ticker for a list, plus the view the cell attaches to it.
 */
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
	class TickerViewItem : IGenericListViewItem<TickerViewItem>
	{
		public TickerViewItem(RPCTicker ticker)
		{
			this.ticker = ticker;
		}

		RPCTicker ticker;
		public RPCTicker Ticker
		{
			get => ticker;
		}

		/// <summary>
		/// This stays null until a TickerViewCell binds this item.
		/// </summary>
		public TickerView TickerView;

		public TickerViewItem Item { get => this; }
	}
}
