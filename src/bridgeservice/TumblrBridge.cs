/*
 * Converts Tumblr feed items to Messages, using the cleaned title as the message text. A bare
 * title "Photo" is replaced with a line naming the blog. TumblrBridge binds this processor to the
 * Tumblr type.
 */
using telvelio.system;

namespace telvelio.bridgeservice
{
    internal class TumblrProcessor : FeedProcessorGeneric<FeedParser, TumblrConfig>
    {
        public TumblrProcessor(BridgeManager bridgeManager) : base(bridgeManager) { }

        protected override Message ProcessSingleItem(FeedItem item, TumblrConfig config)
        {
            Message msg = new Message();
            var txt = CleanTitle(item.Title);

            // The comparison runs after CleanTitle, so only a title that cleans to exactly "Photo"
            // is replaced. For example, BlogName "art" gives "New Photo by art".
            if (txt == "Photo")
            {
                txt = "New Photo by " + config.BlogName;
            }
            msg.Text = txt;

            // Only the first image and the first link are used, and the message never gets a
            // separate title.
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

    class TumblrBridge : Bridge
    {
        public TumblrBridge(BridgeManager bridgeManager) :
            base(BridgeType.Tumblr, bridgeManager, new TumblrProcessor(bridgeManager))
        { }
    }
}
