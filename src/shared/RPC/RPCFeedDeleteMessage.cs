/*
 * Asks to delete one message, named by the inherited time key, feed id and message id. The reply
 * is a bool result.
 */
namespace telvelio.shared.RPC
{
    internal class RPCFeedDeleteMessageRequest : RPCFeedMessageRequestBase
    {
        public RPCFeedDeleteMessageRequest() : base(PathInfo.FeedDeleteMessage)
        {
        }
    }

    internal class RPCFeedDeleteMessageResponse : RPCBoolResponse
    {
        public RPCFeedDeleteMessageResponse()
        {
        }
    }
}
