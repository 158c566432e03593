/*
 * Plain holder for an external message id, a ticker identifier string, and ticker and feed ids.
 */
namespace telvelio.shared.RPC
{
    internal class SchemeInfo
    {
        public long ExternalMessageId;
        public string TickerIdentifier;
        public long TickerId;
        public long FeedId;
    }
}
