/*
 * Response to the ticker status request, carrying an RPCPublicTickerStatusResult.
 */
namespace telvelio.shared.RPC
{
    internal class RPCPublicTickerStatusResponse : RPCResponse<RPCPublicTickerStatusResult>
    {
        public RPCPublicTickerStatusResponse() : base()
        {}
    }
}
