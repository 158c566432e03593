/*
 * Builds Pinterest pin Messages from feed items. Text comes from the cleaned summary, with a
 * fallback that names the configured user. The image is the first image source found in the raw
 * summary HTML, not in the item's image list.
 */
using System;

namespace telvelio.bridgeservice
{
    internal class PinterestProcessor : FeedProcessorGeneric<FeedParser, PinterestConfig>
    {
        public PinterestProcessor(BridgeManager bridgeManager) : base(bridgeManager) { }

        protected override Message ProcessSingleItem(FeedItem item, PinterestConfig config)
        {
            Message msg = new Message();
            if (!String.IsNullOrEmpty(item.Summary))
            {
                msg.Text = RssFeedParser.CleanString(item.Summary, true);
            }

            // Text of at most one character, such as a lone "." left after cleaning, counts as
            // empty. It is replaced, for example with "New Pin by anna" when config.User is
            // "anna".
            if (String.IsNullOrWhiteSpace(msg.Text) || msg.Text.Length <= 1)
            {
                msg.Text = "New Pin by " + config.User;
            }

            if (item.Links.Count > 0)
            {
                msg.Url = item.Links[0];
            }

            if (config.IncludeImage)
            {
                // The raw summary is scanned here because CleanString removes the img tags from
                // the text version.
                var imgs = FeedParser.GetImageSource(item.Summary);
                if (imgs.Count > 0)
                {
                    msg.ImageUrl = imgs[0].AbsoluteUri;
                }
            }

            return msg;
        }

    }

    class PinterestBridge : Bridge
    {
        public PinterestBridge(BridgeManager bridgeManager) :
            base(BridgeType.Pinterest, bridgeManager, new PinterestProcessor(bridgeManager))
        {
        }


    }
}
