/*
 * Shows a trending timeline message in a recycled list cell. The message view is built on the
 * first item and updated in place after that, and the cell height follows the view's computed
 * height.
 */
using telvelio.shared.RPC;


namespace telvelio
{
    class TimeLineTrendMessageViewCell : MessageViewCellGeneric<TimeLineMessageViewItem>
    {
        [Xamarin.Forms.Internals.Preserve]
        public TimeLineTrendMessageViewCell()
        {
            isRecycledCell = true;
        }


        protected override void ItemChanged(TimeLineMessageViewItem item)
		{
            messageItem = item;

			var message = item.Message;
            var ticker = item.Ticker;
            var feed = item.Feed;


            // When the message or feed is missing, all three values are replaced together by the
            // welcome placeholders.
            if (message == null || message == null || feed == null)
            {
                message = WelcomePage.WelcomeMessage;
                ticker = WelcomePage.WelcomeTicker;
                feed = WelcomePage.WelcomeFeed;
            }





            if (messageView != null)
            {
                messageView.Update(message, ticker, feed);
                messageView.UpdateSeparatorLine(item.SkipSeparatorLine);
            }
            else
            {

                // By default the cell shows an excerpt with no image or date. The full-message
                // setting sets only InCell and ShowTrendBorder.
                MessageViewOptions options = new MessageViewOptions() { InCell = true, ShowImage = false, ShowDate = false, Excerpt = true, ShowTrendBorder = true };
                if (CoreInfo.Settings.TrendingShowFullMessage)
                    options = new MessageViewOptions() { InCell = true, ShowTrendBorder = true };



                messageView = new MessageView(message, ticker, feed, options);
                messageView.UpdateSeparatorLine(item.SkipSeparatorLine);
                messageView.EnableTapEvents();
                View = messageView;
            }

            // This is read after the update or construction, so the height matches the content
            // just set.
            Height = messageView.CalculatedHeight;
            
        }
    }
}
