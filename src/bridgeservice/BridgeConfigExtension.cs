/*
 * Validates a bridge configuration by building a processor for its bridge type and delegating to
 * that processor's own TestConfig. The processor is constructed with a null bridge manager and
 * used only for this check, so nothing else in the processor is exercised here.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using telvelio.system;

namespace telvelio.bridgeservice
{
    static class BridgeConfigExtension
    {
        /// <summary>
        /// Returns false for a null config and true for BridgeType.None without any check; every
        /// other type returns whatever the matching processor reports.
        /// </summary>
        public static Task<bool> TestConfig(this BridgeConfig bridgeConfig)
        {


            if (bridgeConfig == null)
            {
                return Task.FromResult(false);
            }

            var type = bridgeConfig.BridgeType;

            if (type == BridgeType.None)
            {
                return Task.FromResult(true);
            }
            Processor processor;

            // Each supported type maps to one processor class, so a BridgeType value added without
            // a case here makes this method throw for it.
            switch (type)
            {
                case BridgeType.RSS:
                    processor = new RssProcessor(null);
                    break;
                case BridgeType.Reddit:
                    processor = new RedditProcessor(null);
                    break;
                case BridgeType.Tumblr:
                    processor = new TumblrProcessor(null);
                    break;
                case BridgeType.YouTube:
                    processor = new YouTubeProcessor(null);
                    break;
                case BridgeType.BuzzFeed:
                    processor = new BuzzFeedProcessor(null);
                    break;
                case BridgeType.Flickr:
                    processor = new FlickrProcessor(null);
                    break;
                case BridgeType.Pinterest:
                    processor = new PinterestProcessor(null);
                    break;
                case BridgeType.DeviantArt:
                    processor = new DeviantArtProcessor(null);
                    break;
                case BridgeType.Instagram:
                    processor = new InstagramProcessor(null);
                    break;
                case BridgeType.Facebook:
                    processor = new FacebookProcessor(null);
                    break;
                case BridgeType.Twitter:
                    processor = new TwitterProcessor(null);
                    break;
                // Any other value, including an undefined enum value cast from an integer, throws
                // synchronously rather than returning a faulted task, because the method is not
                // async.
                default:
                    throw new ArgumentException("BridgeConfigExtension.TestConfig failed");
            }

            return processor.TestConfig(bridgeConfig);
        }
    }
}
