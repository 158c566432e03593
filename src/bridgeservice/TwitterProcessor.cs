/*
 * Pulls a user's timeline from the Twitter API and turns each tweet into a Message through the
 * base Processor: GetUrl builds the request, ProcessResponse deserializes a tweet list,
 * ProcessTweets filters and rewrites it, and ProcessSingleItem shortens each text. The small
 * classes at the top mirror the JSON by field name, and any failure ends in ProcessError, which
 * throws.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using telvelio.system;
using Newtonsoft.Json;
using System;
using System.Text;

namespace telvelio.bridgeservice
{
    class TwitterErrorMessage
    {
        public string message;
        public long code;
    }

    class TwitterError
    {
        public List<TwitterErrorMessage> errors;
    }

    class TweetUserMention
    {
        public string screen_name;
        public string name;
    }

    class TweetUrls
    {
        public string url;
        public string expanded_url;
        public string display_url;
    }

    class TweetEntities
    {
        public List<TweetUserMention> user_mentions;
        public List<TweetUrls> urls;
    }

    /// <summary>
    /// Json.NET fills the public fields by matching JSON key names.
    /// </summary>
    class Tweet
    {
        public string id_str;
        public string text;
        public TweetEntities entities;
        /// <summary>
        /// Not part of the API response; ProcessTweets or test mode fills it.
        /// </summary>
        public string url;
    }

    class TwitterProcessor : Processor<Tweet, TwitterConfig>
    {
        public TwitterProcessor(BridgeManager bridgeManager)
          : base(bridgeManager)
        {
            // The token is read once here, so every request from this processor carries the same
            // bearer value.
            AddHeader("Authorization", "Bearer " + BridgeManager.TwitterAccessToken);
        }

        protected override string GetLinkUrl(Tweet item)
        {
            return item.url;
        }

        protected override Uri GetUrl(UrlData urlData)
        {
            if (TestMode)
                return base.GetUrl(urlData);

            // The screen name is the URL path with every slash removed, e.g. /example/ gives
            // example.
            string screenName = new Uri(urlData.Url).LocalPath.Replace("/", string.Empty);

            // Asks for the timeline without replies or retweets, with user objects trimmed.
            return new Uri("https://api.twitter.com/1.1/statuses/user_timeline.json?screen_name=" + screenName + "&exclude_replies=true&include_rts=false&trim_user=true");
        }

        protected async override Task ProcessResponse(byte[] response, UrlData urlData)
        {
            string raw = Encoding.UTF8.GetString(response);
            string screenName = new Uri(urlData.Url).LocalPath.Replace("/", string.Empty);

            if (TestMode)
            {
                List<Tweet> l = new List<Tweet>();

                // In test mode the page counts as valid only if it contains "@" plus the screen
                // name.
                if (raw.Contains("@" + screenName))
                {
                    l.Add(new Tweet
                    {
                        url = urlData.Url
                    });
                }

                ProcessItems(l, urlData);
                return;
            }

            List<Tweet> tweets = null;
            try
            {
                // An error reply is a JSON object, not an array, so deserializing a list throws;
                // the exception is handled, tweets stays null and ProcessError reads the error
                // body.
                tweets = JsonConvert.DeserializeObject<List<Tweet>>(raw);
            }
            catch (Exception ex)
            {
                EH.Handle(ex, GetType());
            }

            // ProcessError always throws here, so ProcessTweets never receives null.
            if (tweets == null)
                ProcessError(response, urlData);

            ProcessItems(ProcessTweets(tweets), urlData);

            await Task.Delay(TimeSpan.FromSeconds(0.1)).ConfigureAwait(false);
        }

        protected override void ProcessError(byte[] response, UrlData urlData)
        {
            string descr = "Twitter Request Failed.";
            TwitterError error = null;

            try
            {
                string raw = Encoding.UTF8.GetString(response);
                error = JsonConvert.DeserializeObject<TwitterError>(raw);
            }
            catch (Exception ex)
            {
                EH.Handle(ex, GetType());
            }

            if (error != null && error.errors != null)
            {
                // Entries with empty messages are skipped; each other adds " (code) message", e.g.
                // "Twitter Request Failed. (50) User not found."
                foreach (TwitterErrorMessage message in error.errors)
                {
                    if (string.IsNullOrEmpty(message.message))
                        continue;

                    descr += " (" + message.code + ") ";
                    descr += message.message;
                }
            }

            throw new ArgumentException(descr);
        }

        private List<Tweet> ProcessTweets(List<Tweet> tweets)
        {
            List<Tweet> validTweets = new List<Tweet>();

            // Tweets with empty text are dropped; the kept ones are edited in place, so adding
            // before editing still returns the edited object.
            foreach (Tweet tweet in tweets)
            {
                if (string.IsNullOrEmpty(tweet.text))
                    continue;

                validTweets.Add(tweet);

                // The link is built from id_str alone, with a fixed "s" in the user segment.
                tweet.url = "https://twitter.com/s/status/" + tweet.id_str;

                if (tweet.entities != null)
                {
                    StringBuilder b = new StringBuilder(tweet.text);

                    if (tweet.entities.user_mentions != null)
                    {
                        foreach (TweetUserMention m in tweet.entities.user_mentions)
                        {
                            // Replaces every occurrence, turning "@example" into "Example Name
                            // (@example)"; mentions are rewritten before links.
                            b = b.Replace("@" + m.screen_name, m.name + " (@" + m.screen_name + ")");
                        }
                    }

                    if (tweet.entities.urls != null)
                    {
                        foreach (TweetUrls url in tweet.entities.urls)
                        {
                            // Short links in the text become their display form.
                            b = b.Replace(url.url, url.display_url);
                        }
                    }

                    tweet.text = b.ToString();
                }
            }

            return validTweets;
        }

        protected override Message ProcessSingleItem(Tweet item, TwitterConfig config)
        {
            Message message = new Message();

            message.Text = item.text;

            // Texts over 120 characters keep the first 120 plus an ellipsis, so 150 characters
            // become 121; exactly 120 stays unchanged.
            if (message.Text.Length > 120)
                message.Text = message.Text.Substring(0, 120) + "…";

            message.Url = item.url;

            return message;
        }
    }
}
