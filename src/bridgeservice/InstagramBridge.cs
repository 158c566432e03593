/*
 * Reads an Instagram media JSON response into small data classes and turns each item into a
 * Message with a shortened caption, its link and optionally the standard-resolution image. The
 * processor decodes the bytes as UTF-8, deserializes them with Json.NET, hands the items to
 * ProcessItems and pauses 0.1 seconds. InstagramBridge binds the processor to the Instagram type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using telvelio.shared;


namespace telvelio.bridgeservice
{
    class InstagramImageInfo
    {
        public string url;
    }

    class InstagramImages
    {
        public InstagramImageInfo standard_resolution;
    }

    class InstagramCaption
    {
        public string text;
    }

    class InstagramItem
    {
        public string link;
        public InstagramImages images;
        public InstagramCaption caption;

    }

    /// <summary>
    /// Json.NET fills these public fields from keys of the same name, and keys absent from the JSON
    /// leave their fields null.
    /// </summary>
    class InstagramMedia
    {
        public string status;
        public List<InstagramItem> items;
    }

    class InstagramProcessor : Processor<InstagramItem, InstagramConfig>
    {
        public InstagramProcessor(BridgeManager bridgeManager) : base(bridgeManager) { }

        protected override string GetLinkUrl(InstagramItem item)
        {
            return item.link;
        }


        protected override async Task ProcessResponse(byte[] response, UrlData urlData)
        {
            var str = System.Text.Encoding.UTF8.GetString(response);
            var media = JsonConvert.DeserializeObject<InstagramMedia>(str);
            // If the JSON has no items key, media.items is null at this point.
            this.ProcessItems(media.items, urlData);
            await Task.Delay(TimeSpan.FromSeconds(0.1)).ConfigureAwait(false);
        }

        protected override Message ProcessSingleItem(InstagramItem item, InstagramConfig config)
        {

            Message msg = new Message();
            // Text starts as an empty string rather than null, so a post without a caption still
            // has a non-null body.
            msg.Text = string.Empty;
            if (item.caption != null && !string.IsNullOrWhiteSpace(item.caption.text))
            {
                msg.Text = Helper.ShortenString(item.caption.text, 120, 140);
            }
            msg.Url = item.link;

            if (config.IncludeImage)
            {
                // The images object and its standard_resolution entry are each null-checked,
                // because either may be missing from the JSON.
                if (item.images != null && item.images.standard_resolution != null)
                {
                    msg.ImageUrl = item.images.standard_resolution.url;
                }
            }


            return msg;
        }

    }

    class InstagramBridge : Bridge
    {
        public InstagramBridge(BridgeManager bridgeManager) :
            base(BridgeType.Instagram, bridgeManager, new InstagramProcessor(bridgeManager))
        {
        }
    }
}
