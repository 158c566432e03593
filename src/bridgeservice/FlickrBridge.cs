/*
 * Converts Flickr feed items to Messages, preferring an image URL that contains "_b". It adds a
 * photographer credit read from the raw entry XML. FlickrBridge binds this processor to the Flickr
 * type.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using telvelio.system;

namespace telvelio.bridgeservice
{
    internal class FlickrProcessor : FeedProcessorGeneric<FeedParser, FlickrConfig>
    {
        public FlickrProcessor(BridgeManager bridgeManager) : base(bridgeManager) { }
        protected override Message ProcessSingleItem(FeedItem item, FlickrConfig config)
        {
            Message msg = new Message();

            if (!String.IsNullOrEmpty(item.Title))
            {
                msg.Title = CleanTitle(item.Title);
            }
            if (!String.IsNullOrEmpty(item.Summary))
            {
                msg.Text = RssFeedParser.CleanString(item.Summary, true);
            }

            if (String.IsNullOrWhiteSpace(msg.Text) && !String.IsNullOrWhiteSpace(msg.Title))
            {
                msg.Text = msg.Title;
                msg.Title = null;
            }

            if (config.IncludeImage && item.Images.Count > 0)
            {
                // The first image containing "_b" after position 0 wins, and the first image is
                // the fallback. For example, [x_m.jpg, x_b.jpg] yields x_b.jpg.
                foreach (var image in item.Images)
                {
                    if (image.IndexOf("_b") > 0)
                    {
                        msg.ImageUrl = image;
                        break;
                    }
                }
                if (String.IsNullOrWhiteSpace(msg.ImageUrl))
                {
                    msg.ImageUrl = item.Images[0];
                }
            }

            if (item.Links.Count > 0)
            {
                msg.Url = item.Links[0];
            }

            try
            {
                // Only the first child with local name credit is used, and its text gets the
                // prefix "By ".
                var artist = item.Element.Elements().Where(e => e.Name.LocalName == "credit").FirstOrDefault();
                if (artist != null)
                {
                    msg.ImageCopyright = "By " + artist.Value;
                }
            }
            catch (Exception e)
            {
                EH.Handle(e, GetType());
            }


            return msg;
        }
    }

    class FlickrBridge : Bridge
    {
        public FlickrBridge(BridgeManager bridgeManager) :
            base(BridgeType.Flickr, bridgeManager, new FlickrProcessor(bridgeManager))
        { }
    }
}
