/*
 * Holds a ticker for a list, plus the excerpt view the cell attaches to it.
 */
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
	class TickerExcerptViewItem : IGenericListViewItem<TickerExcerptViewItem>
	{
		public TickerExcerptViewItem(RPCTicker ticker)
		{
			this.ticker = ticker;
		}

		RPCTicker ticker;
		public RPCTicker Ticker
		{
			get => ticker;
		}

		/// <summary>
		/// This stays null until a TickerExcerptViewCell binds this item.
		/// </summary>
		public TickerExcerptView TickerExcerptView;

		public TickerExcerptViewItem Item { get => this; }
	}
}
