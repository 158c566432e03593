/*
 * Ticker request that asks the server for an upload token.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadTokenRequest : RPCTickerRequestBase
    {
        public RPCUploadTokenRequest() : base("upload/requesttoken")
        { }
    }
}
