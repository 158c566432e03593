/*
 * Base class for processors whose source is a syndication feed. Each response is parsed by a fresh
 * instance of parser type P into FeedItems, which then go through the inherited ProcessItems. An
 * item's link URL is its first link, or null when it has none.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using telvelio.system;

namespace telvelio.bridgeservice
{
    abstract class FeedProcessorGeneric<P, C> : Processor<FeedItem, C>
        where P : FeedParser, new()
        where C : BridgeConfig
    {
        public FeedProcessorGeneric(BridgeManager bridgeManager) : base(bridgeManager) { }

        protected override string GetLinkUrl(FeedItem item)
        {
            return item.Links.FirstOrDefault();
        }

        protected override async Task ProcessResponse(byte[] response, UrlData urlData)
        {
            var parser = new P();
            this.ProcessItems(parser.Parse(response), urlData);
            // Pauses 0.2 seconds after each response before the task completes.
            await Task.Delay(TimeSpan.FromSeconds(0.2)).ConfigureAwait(false);

        }
    }
}
