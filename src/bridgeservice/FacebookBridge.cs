/*
 * Defines the Facebook bridge, which sets ProcessDelay to 60 minutes. It also defines plain data
 * shapes for page posts and error responses, whose lowercase public fields are read by name.
 */
using System;
using System.Collections.Generic;
using telvelio.system;

namespace telvelio.bridgeservice
{
    class FacebookBridge : Bridge
    {
        public FacebookBridge(BridgeManager bridgeManager) :
            base(BridgeType.Facebook, bridgeManager, new FacebookProcessor(bridgeManager))
        {
            ProcessDelay = TimeSpan.FromMinutes(60);
        }
    }

    class FacebookPageMessage
    {
        public string message;
        public string id;
        public string url;
    }

    class FacebookPage
    {
        public List<FacebookPageMessage> data;
        /// <summary>
        /// Keeps only posts with a non-blank message and fills each kept post's url with the
        /// Facebook base address followed by its id. This changes the original objects rather than
        /// copies, and a null data list throws.
        /// </summary>
        public List<FacebookPageMessage> GetData()
        {
            var list = new List<FacebookPageMessage>();
            foreach (var item in data)
            {
                if (string.IsNullOrWhiteSpace(item.message))
                {
                    continue;
                }
                // The post id forms the path of the link, for example an id "12_34" becomes the
                // base address plus "12_34".
                item.url = "https://www.facebook.com/" + item.id;
                list.Add(item);
            }
            return list;
        }
    }

    class FacebookErrorMessage
    {
        public string message;
        public string type;
        public long code;
        public string fbtrace_id;
    }

    class FacebookError
    {
        public FacebookErrorMessage error;
    }
}
