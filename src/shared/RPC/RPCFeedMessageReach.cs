/*
 * Asks for reach figures for one message, identified by the inherited time key, feed id and
 * message id. The figures come back as RPCMessageStats.
 */
namespace telvelio.shared.RPC
{
    internal class RPCFeedMessageReachRequest : RPCFeedMessageRequestBase
    {
        public RPCFeedMessageReachRequest() : base(PathInfo.FeedMessageReach)
        {
        }
    }

    internal class RPCMessageStats : IPackable
    {
        /// <summary>
        /// Starts false. This flag and the three counts are packed in this fixed order, which
        /// UnPack must follow.
        /// </summary>
        public bool HasStats = false;
        public int PushCount;
        public int Impressions;
        public int Interactions;

        public void Pack(PackWriter writer)
        {
            writer.Write(HasStats);
            writer.Write(PushCount);
            writer.Write(Impressions);
            writer.Write(Interactions);
        }

        public void UnPack(PackReader reader)
        {
            reader.Read(out HasStats);
            reader.Read(out PushCount);
            reader.Read(out Impressions);
            reader.Read(out Interactions);
        }
    }

    internal class RPCFeedMessageReachResponse : RPCResponse<RPCMessageStats>
    {
        public RPCFeedMessageReachResponse()
        {
        }
    }
}
