using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// TickerView variant whose description label shows a shortened form of the ticker's
    /// description.
    /// </summary>
    class ShortendTickerView : TickerView
    {
        public ShortendTickerView(RPCTicker ticker, bool inCell) : base(ticker, inCell, true)
        { }

        /// <summary>
        /// Replaces the base view's description text with the output of the shared ShortenString
        /// helper.
        /// </summary>
        override protected void UpdateDescription(RPCTicker ticker, Label label)
        {
            label.Text = telvelio.shared.Helper.ShortenString(ticker.Description, 120, 140);
        }
    }
}
