/*
 * Fetches a page's recent posts from the Graph API and turns them into Messages through the base
 * Processor: GetUrl builds the request, ProcessResponse parses it and hands items to ProcessItems,
 * and ProcessError throws on bad data. In test mode the base URL is fetched and only checked for a
 * page marker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using telvelio.system;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace telvelio.bridgeservice
{
    class FacebookProcessor : Processor<FacebookPageMessage, FacebookConfig>
    {
        public FacebookProcessor(BridgeManager bridgeManager)
          : base (bridgeManager)
        {
        }

        protected override string GetLinkUrl(FacebookPageMessage item)
        {
            return item.url;
        }

        protected override Uri GetUrl(UrlData urlData)
        {
            if (TestMode)
                return base.GetUrl(urlData);

            string pageName = new Uri(urlData.Url).LocalPath.Replace("/", string.Empty);

            return new Uri("https://graph.facebook.com/v2.6/" + pageName + "/posts?limit=5&access_token=" + BridgeManager.FacebookAccessToken);
        }

        protected async override Task ProcessResponse(byte[] response, UrlData urlData)
        {
            string raw = Encoding.UTF8.GetString(response);

            if (TestMode)
            {
                List<FacebookPageMessage> l = new List<FacebookPageMessage>();

                if (raw.Contains("content=\"fb://page/"))
                {
                    l.Add(new FacebookPageMessage
                    {
                        url = urlData.Url
                    });
                }

                ProcessItems(l, urlData);
                return;
            }

            FacebookPage page = JsonConvert.DeserializeObject<FacebookPage>(raw);

            // The ProcessError override below always throws, so a missing body or data list stops
            // here.
            if (page == null || page.data == null)
                ProcessError(response, urlData);

            ProcessItems(page.GetData(), urlData);

            // Completes the returned task about 100 ms after the items are processed.
            await Task.Delay(TimeSpan.FromSeconds(0.1)).ConfigureAwait(false);
        }

        protected override void ProcessError(byte[] response, UrlData urlData)
        {
            string descr = "Facebook Request Failed.";
            FacebookError error = null;

            try
            {
                string raw = Encoding.UTF8.GetString(response);
                error = JsonConvert.DeserializeObject<FacebookError>(raw);
            }
            catch (Exception ex)
            {
                EH.Handle(ex, GetType());
            }

            // Appends the API's message and code, e.g. "Facebook Request Failed. Bad token (100)".
            if (error != null && error.error != null && error.error.message != null)
            {
                descr += " ";
                descr += error.error.message + " (" + error.error.code + ")";
            }

            throw new ArgumentException(descr);
        }

        protected override Message ProcessSingleItem(FacebookPageMessage item, FacebookConfig config)
        {
            return new Message()
            {
                Text = shared.Helper.ShortenString(item.message, 120, 140),
                Url = item.url
            };
        }
    }
}
