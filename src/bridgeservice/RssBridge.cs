/*
 * Turns generic RSS items into Messages through a per-host parser table that falls back to
 * DefaultRssFeedParser. It also provides CleanString, the HTML-to-plain-text shortener the other
 * feed processors call. RssProcessor picks the parser from the host of the configured feed URL.
 * The default parser builds title, text, image and link, then drops a title that duplicates or
 * replaces the text. RssBridge sets MaxTaskCount to 12.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace telvelio.bridgeservice
{
    internal class DefaultRssFeedParser : RssFeedParser
    {
        /// <summary>
        /// msg.Text starts as null, and += on a null string yields just the cleaned summary.
        /// </summary>
        public override Message SyndicationItem(FeedItem item, RssConfig config)
        {
            Message msg = new Message();
            if (item.Title != null)
            {
                msg.Title = Processor.CleanTitle(item.Title);
            }
            var summary = item.Summary;
            if (summary != null)
            {
                // config.IgnoreLinkContent decides here whether anchor text is kept, unlike the
                // title fallback below, which always drops it.
                var cleanedSummary = CleanString(summary, config.IgnoreLinkContent);
                if (!string.IsNullOrWhiteSpace(cleanedSummary))
                {
                    msg.Text += cleanedSummary;
                }
            }

            if (config.IncludeImage && item.Images.Count > 0)
            {
                msg.ImageUrl = item.Images[0];
            }

            if (item.Links.Count > 0)
            {
                msg.Url = item.Links[0];
            }

            // With no text, the cleaned title becomes the text. For example, Title "News" with an
            // empty summary gives Text "News" and Title null.
            if (string.IsNullOrEmpty(msg.Text) && !string.IsNullOrEmpty(msg.Title))
            {
                msg.Text = RssFeedParser.CleanString(msg.Title, true);
                msg.Title = null;
            }

            // A title equal to the text is dropped, so the same words are not shown twice.
            if (!string.IsNullOrEmpty(msg.Text) && msg.Text == msg.Title)
            {
                msg.Title = null;
            }

            return msg;
        }
    }

    class RssBridge : Bridge
    {
        public RssBridge(BridgeManager bridgeManager) :
            base(BridgeType.RSS, bridgeManager, new RssProcessor(bridgeManager))
        {
            MaxTaskCount = 12;
        }
    }

    /// <summary>
    /// Subclasses list the hosts they handle in TargetHosts, and RssProcessor looks hosts up by
    /// exact string match.
    /// </summary>
    abstract class RssFeedParser
    {
        public virtual string[] TargetHosts
        {
            get { return new[] { "*" }; }
        }
        public abstract Message SyndicationItem(FeedItem item, RssConfig config);

        /// <summary>
        /// Copies only text outside angle-bracket tags. Line breaks become sentence breaks,
        /// whitespace runs collapse, and output stops at the first word boundary after 120
        /// characters with an ellipsis. The text is HTML-decoded both before and after this pass.
        /// </summary>
        public static string CleanString(string source, bool ignoreLinkContent)
        {
            // Decoding first turns encoded markup such as &lt;b&gt; into a real tag, which is then
            // stripped below.
            source = System.Net.WebUtility.HtmlDecode(source);


            StringBuilder sb = new StringBuilder(source.Length / 2);
            bool isInTag = false;
            int sourceLen = source.Length;
            char lastChar = '\0';
            // tag holds the characters of the most recent tag, such as "a href=x". It resets at
            // each '<' but is kept after '>', so it always describes the tag that precedes the
            // current text.
            string tag = string.Empty;
            for (int i = 0; i < sourceLen; i++)
            {
                char c = source[i];

                if (c == '<')
                {
                    isInTag = true;
                    tag = string.Empty;
                    continue;
                }
                else if (c == '>')
                {
                    isInTag = false;
                    continue;
                }
                else if (c == '\n')
                {
                    // Once more than 3 characters are written, a newline becomes a sentence break.
                    // After '.', '!' or '"' only a space is added, otherwise ". " is added, so
                    // "Hello\nWorld" becomes "Hello. World". Earlier newlines are dropped without
                    // a space.
                    if (!isInTag && sb.Length > 3)
                    {
                        if (lastChar == '.' || lastChar == '!' || lastChar == '"')
                        {
                            sb.Append(' ');
                            lastChar = ' ';
                        }
                        if (lastChar != ' ')
                        {
                            lastChar = ' ';
                            sb.Append(". ");
                        }
                    }
                    continue;
                }
                else if (c == '\t')
                {
                    continue;
                }
                else if (c == '\r')
                {
                    continue;
                }

                if (!isInTag)
                {
                    // With ignoreLinkContent, text after an opening anchor tag is skipped until
                    // the next tag begins. For example, "<a href=x>link</a> rest" keeps only "
                    // rest", because "</a" resets tag.
                    if (ignoreLinkContent && tag.StartsWith("a "))
                    {
                        continue;
                    }

                    // Whitespace after whitespace, and whitespace before any output, is never
                    // written, so each run keeps only its first character.
                    if (Char.IsWhiteSpace(lastChar) && Char.IsWhiteSpace(c))
                    {
                        continue;
                    }

                    if (Char.IsWhiteSpace(c) && sb.Length == 0)
                    {
                        continue;
                    }

                    // conclude after 120 characters
                    if (sb.Length > 120 && !Char.IsWhiteSpace(lastChar) && Char.IsWhiteSpace(c))
                    {
                        sb.Append("…");
                        break;
                    }

                    sb.Append(c);
                    lastChar = c;
                }
                else
                {
                    // Characters inside a tag only build up tag and are never written to the
                    // output.
                    tag += c;
                }
            }


            // Trailing whitespace, commas and opening brackets are trimmed, so "Read more ("
            // becomes "Read more".
            while (sb.Length > 0)
            {
                var lc = sb[sb.Length - 1];
                if (Char.IsWhiteSpace(lc) || lc == ',' || lc == '(' || lc == '[')
                {
                    sb.Length -= 1;
                }
                else
                {
                    break;
                }
            }

            return System.Web.HttpUtility.HtmlDecode(sb.ToString());
        }
    }

    class RssProcessor : FeedProcessorGeneric<FeedParser, RssConfig>
    {
        /// <summary>
        /// Maps a host name to the parser registered for it through AddParser, and a later parser
        /// listing the same host replaces the earlier one.
        /// </summary>
        private Dictionary<string, RssFeedParser> parsers = new Dictionary<string, RssFeedParser>();
        private DefaultRssFeedParser defaultParser = new DefaultRssFeedParser();
        public RssProcessor(BridgeManager bridgeManager) : base(bridgeManager) { }

        private void AddParser(RssFeedParser parser)
        {
            var hosts = parser.TargetHosts;
            for (int i = 0; i < hosts.Length; i++)
            {
                parsers[parser.TargetHosts[i]] = parser;
            }
        }

        /// <summary>
        /// Returns the parser registered for exactly this host, or the shared default parser.
        /// </summary>
        private RssFeedParser GetParser(string host)
        {
            RssFeedParser parser = null;
            if (parsers.TryGetValue(host, out parser))
            {
                return parser;
            }
            return defaultParser;
        }



        protected override Message ProcessSingleItem(FeedItem item, RssConfig config)
        {
            // The host comes from config.Url, not from the item's own link, so all items of one
            // feed use the same parser. new Uri throws if config.Url is not an absolute URI.
            var url = new Uri(config.Url);
            var parser = this.GetParser(url.Host);
            return parser.SyndicationItem(item, config);
        }
    }
}
