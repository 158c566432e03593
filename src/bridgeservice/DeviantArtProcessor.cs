using System;
using System.Linq;

using System.Net.Http;
using System.Net.Http.Headers;



using System.Xml.Linq;

using Newtonsoft.Json;

using telvelio.shared;
using telvelio.system;

namespace telvelio.bridgeservice
{
    class DeviantArtProcessor : FeedProcessorGeneric<FeedParser, DeviantArtConfig>
    {
        public DeviantArtProcessor(BridgeManager bridgeManager) : base(bridgeManager)
        {
        }

        public override string GetUserAgent()
        {
            return "rss parser";
        }

        protected override Message ProcessSingleItem(FeedItem item, DeviantArtConfig config)
        {
            var message = new Message();
           
            // Title

            if (!string.IsNullOrEmpty(item.Title))
            {
                message.Title = CleanTitle(item.Title); 
            }

            // summary

            if (!string.IsNullOrEmpty(item.Summary))
            {
                message.Text = RssFeedParser.CleanString(item.Summary, true);
            }

            // A title-only item shows its title as text: title "Sunset" with an empty summary ends
            // with Text "Sunset" and Title null.
            if(string.IsNullOrWhiteSpace(message.Text) && !string.IsNullOrWhiteSpace(message.Title))
            {
                message.Text = message.Title;
                message.Title = null;
            }

            // url

            if(item.Links.Count > 0)
            {
                message.Url = item.Links[0];
            }

            // image
            var images = FeedParser.GetImageSource(item.Summary, false);
            if (images.Count > 0) 
                message.ImageUrl = images[0].AbsoluteUri;

            // get author also from credit tag
            try
            {
                // Matches on LocalName, so a credit element in any namespace counts, and only the
                // first one is used. An exception here is handled, and the message built so far is
                // still returned.
                var credit = item.Element.Elements().Where(e => e.Name.LocalName == "credit").FirstOrDefault();

                if (credit != null)
                    message.ImageCopyright = "By " + credit.Value;
            }
            catch (Exception ex)
            {
                EH.Handle(ex, GetType());
            }

            return message;
        }
    }
}
