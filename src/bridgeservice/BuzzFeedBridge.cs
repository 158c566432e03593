/*
 * Maps a parsed BuzzFeed feed item to a Message using the shared FeedParser, and binds that
 * processor to the BuzzFeed bridge type.
 */
using System;
using telvelio.system;

namespace telvelio.bridgeservice
{
    internal class BuzzFeedProcessor : FeedProcessorGeneric<FeedParser, BuzzFeedConfig>
    {
        public BuzzFeedProcessor(BridgeManager bridgeManager) : base(bridgeManager) { }

        protected override Message ProcessSingleItem(FeedItem item, BuzzFeedConfig config)
        {
            Message msg = new Message();


            if (!String.IsNullOrEmpty(item.Title))
            {
                msg.Title = CleanTitle(item.Title);
            }
            if (!String.IsNullOrEmpty(item.Summary))
            {
                // Passing true drops the text of anchor tags while the summary is cleaned.
                msg.Text = RssFeedParser.CleanString(item.Summary, true);
            }

            // When only a title survives, it moves into Text so the body is not empty. For
            // example, Title "Quiz" with Text "" becomes Title null and Text "Quiz".
            if (String.IsNullOrWhiteSpace(msg.Text) && !String.IsNullOrWhiteSpace(msg.Title))
            {
                msg.Text = msg.Title;
                msg.Title = null;
            }

            // Only the first image and the first link are used.
            if (config.IncludeImage && item.Images.Count > 0)
            {
                msg.ImageUrl = item.Images[0];
            }
            if (item.Links.Count > 0)
            {
                msg.Url = item.Links[0];
            }

            return msg;
        }
    }

    class BuzzFeedBridge : Bridge
    {
        public BuzzFeedBridge(BridgeManager bridgeManager) :
            base(BridgeType.BuzzFeed, bridgeManager, new BuzzFeedProcessor(bridgeManager))
        { }
    }
}
