/*
 * Handles Reddit listing JSON. RedditApiResponse mirrors the listing shape, and GetChildren
 * extracts posts of kind t3, newest first. RedditProcessor turns each post into a Message with a
 * reddit.com permalink and, when it can, a direct image URL. The bridge sets ProcessDelay to one
 * minute, and the processor pauses 2.5 seconds after each response.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using telvelio.system;
namespace telvelio.bridgeservice
{
    public class RedditApiResponse
    {
        public class listingkind
        {
            public List<t3kind> children;
            public string modhash = string.Empty;
        }

        public class t3kind
        {
            public t3child data;
            public string kind = string.Empty;
        }

        public class t3child
        {
            public long created_utc;
            public string subreddit = string.Empty;
            public string permalink = string.Empty;
            public string url = string.Empty;
            public string title = string.Empty;
        }

        public listingkind data;
        public string kind = string.Empty;

        /// <summary>
        /// Returns only children whose kind is "t3", sorted by created_utc. If data or children is
        /// null, the exception goes to EH.Handle and whatever was collected so far, possibly
        /// nothing, is returned.
        /// </summary>
        public List<t3child> GetChildren()
        {
            var list = new List<t3child>();
            try
            {
                for (int i = 0; i < data.children.Count; i++)
                {
                    var item = data.children[i];
                    if (item.kind == "t3")
                    {
                        list.Add(item.data);
                    }
                }
            }
            catch (Exception e)
            {
                EH.Handle(e, GetType());
            }

            // Negating CompareTo gives descending order, so timestamps 100, 300, 200 come out as
            // 300, 200, 100.
            list.Sort((a, b) => -1 * a.created_utc.CompareTo(b.created_utc));

            return list;
        }
    }

    class RedditBridge : Bridge
    {
        public RedditBridge(BridgeManager bridgeManager) :
            base(BridgeType.Reddit, bridgeManager, new RedditProcessor(bridgeManager))
        {
            ProcessDelay = TimeSpan.FromMinutes(1);
        }
    }

    class RedditProcessor : Processor<RedditApiResponse.t3child, RedditConfig>
    {
        public RedditProcessor(BridgeManager bridgeManager) : base(bridgeManager) { }

        /// <summary>
        /// Returns the permalink as stored, without the host prefix that ProcessSingleItem adds.
        /// </summary>
        protected override string GetLinkUrl(RedditApiResponse.t3child item)
        {
            return item.permalink;
        }

        protected override async Task ProcessResponse(byte[] response, UrlData urlData)
        {
            var str = System.Text.Encoding.UTF8.GetString(response);
            // JsonConvert fills the nested classes from keys matching their field names, and the
            // string fields default to empty when a key is absent.
            var apiResposne = Newtonsoft.Json.JsonConvert.DeserializeObject<RedditApiResponse>(str);
            var itemList = apiResposne.GetChildren();
            this.ProcessItems(itemList, urlData);
            await Task.Delay(TimeSpan.FromSeconds(2.5)).ConfigureAwait(false);
        }

        protected override Message ProcessSingleItem(RedditApiResponse.t3child child, RedditConfig config)
        {
            Message msg = new Message();
            msg.Text = CleanTitle(child.title);
            msg.Url = "http://reddit.com" + child.permalink;

            // Links ending in jpg or png are used as they are. Links starting with the imgur page
            // prefix get ".jpg" appended and the host changed to i.imgur.com, so path abc becomes
            // abc.jpg on i.imgur.com. Any other link gives no image.
            if (config.IncludeImage && !String.IsNullOrEmpty(child.url))
            {
                if (child.url.EndsWith("jpg") || child.url.EndsWith("png"))
                {
                    msg.ImageUrl = child.url;
                }
                else if (child.url.StartsWith("http://imgur.com/"))
                {
                    msg.ImageUrl = child.url + ".jpg";
                    msg.ImageUrl = msg.ImageUrl.Replace("imgur.com", "i.imgur.com");
                }
            }

            return msg;
        }
    }



}
