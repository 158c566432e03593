/*
 * Two recycled list cells for timeline items. The message cell builds one MessageView on its first
 * item and afterwards only updates it with each new item's message, ticker and feed, then takes
 * its height from the view. The loader cell builds its view once and sends taps to TimeLinePage
 * with the current item's LoaderInfo.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using telvelio.shared.RPC;
using MR.Gestures;


namespace telvelio
{
	class TimeLineMessageViewCell : MessageViewCellGeneric<TimeLineMessageViewItem>
	{
		[Preserve]
		public TimeLineMessageViewCell()
		{
			isRecycledCell = true;
		}

		protected override void ItemChanged(TimeLineMessageViewItem item)
		{
			this.messageItem = item;

			RPCMessage message = item.Message;
			RPCTicker ticker = item.Ticker;
			RPCFeed feed = item.Feed;

			if (message == null)
			{
				// An item with no message shows the welcome message, ticker and feed.
				message = WelcomePage.WelcomeMessage;
				ticker = WelcomePage.WelcomeTicker;
				feed = WelcomePage.WelcomeFeed;
			}

			if (ticker == null) 
			{
				// Missing ticker or feed objects are filled with wrappers built from the message's
				// ids.
				ticker = new RPCTickerWrapper (message.TickerId);
			}

			if (feed == null)
			{
				feed = new RPCFeedWrapper (message.TickerId, message.FeedId);
			}
			// A recycled cell keeps its view and only refreshes it, separator included.
			if (messageView != null)
			{
				messageView.Update (message, ticker, feed);
				messageView.UpdateSeparatorLine (item.SkipSeparatorLine);
			}
			else
			{
				MessageViewOptions options = new MessageViewOptions ();
				options.InCell = true;
				options.ShortenString = true;
				options.MarkAsReadSupport = true;

				messageView = new MessageView (message, ticker, feed, options);
				messageView.UpdateSeparatorLine (item.SkipSeparatorLine);
				messageView.EnableTapEvents ();

				View = messageView;
			}

			// Read after the update so the row height fits the current message.
			this.Height = messageView.CalculatedHeight;
		}
	}

	class TimeLineLoaderCell : GenericViewCell<TimeLineMessageViewItem>
	{
		public TimeLineLoaderCell ()
		{
		}

		protected override void ItemChanged (TimeLineMessageViewItem item)
		{
			// The loader view keeps the LoaderInfo of its first item, while LoadTapped reads
			// Item.LoaderInfo when tapped.
			if (View == null)
			{
				TimeLineMessageLoaderView loader = new TimeLineMessageLoaderView (item.LoaderInfo);
				loader.LoadTapped = LoadTapped;
				View = loader;
				Height = View.HeightRequest;
			}
		}

		private void LoadTapped()
		{
			TimeLinePage.Instance.LoaderTapped (Item.LoaderInfo);
		}
	}
}
