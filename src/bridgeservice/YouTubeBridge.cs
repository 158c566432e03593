/*
 * Binds YouTube feeds to YoutubeFeedParser and turns each parsed video into a Message with its
 * title, link, thumbnail and the first paragraph of its description. YouTubeBridge sets
 * MaxTaskCount to 1.
 */
using System;

namespace telvelio.bridgeservice
{
    class YouTubeBridge : Bridge
    {
        public YouTubeBridge(BridgeManager bridgeManager) :
            base(BridgeType.YouTube, bridgeManager, new YouTubeProcessor(bridgeManager))
        {
            MaxTaskCount = 1;
        }
    }

    class YouTubeProcessor : FeedProcessorGeneric<YoutubeFeedParser, YouTubeConfig>
    {
        public YouTubeProcessor(BridgeManager bridgeManager) : base(bridgeManager) { }

        protected override Message ProcessSingleItem(FeedItem item, YouTubeConfig config)
        {
            var title = item.Title;
            var description = item.Summary;

            Message msg = new Message();
            msg.Title = CleanTitle(title);
            msg.Url = item.Links[0];

            if (!string.IsNullOrEmpty(description))
            {
                // Only text before the first blank line is kept, so "Intro\n\nCredits" yields
                // "Intro". HTML entities are decoded, but tags are not stripped.
                var doubleNewLine = description.IndexOf("\n\n");
                if (doubleNewLine >= 0)
                {
                    msg.Text = System.Web.HttpUtility.HtmlDecode(description.Substring(0, doubleNewLine));
                }
                else
                {
                    msg.Text = System.Web.HttpUtility.HtmlDecode(description);
                }
            }

            // The first thumbnail is attached whenever one was parsed.
            if (item.Images.Count > 0)
            {
                msg.ImageUrl = item.Images[0];
            }

            return msg;
        }

    }
}
