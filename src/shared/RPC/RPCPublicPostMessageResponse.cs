/*
 * Response to the public post-message request, carrying an RPCPublicPostMessageResult.
 */
namespace telvelio.shared.RPC
{
    internal class RPCPublicPostMessageResponse : RPCResponse<RPCPublicPostMessageResult>
    {
        public RPCPublicPostMessageResponse() : base()
        {}
    }
}
