/*
 * Wraps a message and its ticker as list items, and the generic base works out which of the
 * ticker's feeds the message belongs to. MessageViewItem resolves that feed on construction and
 * returns itself as Item.
 */
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
	abstract class MessageViewItemGeneric<T> : GenericListViewItem<T>
	{
		protected MessageViewItemGeneric()
		{
		}

		public MessageViewItemGeneric(RPCMessage message, RPCTicker ticker)
		{
			this.Message = message;
			this.Ticker = ticker;
		}

		public RPCMessage Message { get; protected set; }
		public RPCTicker Ticker { get; protected set; }
		public RPCFeed Feed { get; protected set; }

		protected void UpdateFeed()
		{
			// Feed stays null when there is no ticker or no feed id matches, and among duplicate
			// ids the first one is kept.
			if (this.Ticker != null)
			{
				foreach (var feed in this.Ticker.Feeds)
				{
					if (feed.FeedId == this.Message.FeedId)
					{
						this.Feed = feed;
						break;
					}
				}
			}
		}
	}

	class MessageViewItem : MessageViewItemGeneric<MessageViewItem>
	{
		public MessageViewItem(RPCMessage message, RPCTicker ticker) : base(message, ticker)
		{
			UpdateFeed();
		}

		public override MessageViewItem Item { get => this; }
	}
}
