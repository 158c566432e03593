/*
 * Request for "ticker/generatetoken" that sends only the inherited session, user id and ticker id.
 */
namespace telvelio.shared.RPC
{
    class RPCTickerUserGenerateTokenRequest : RPCTickerRequestBase
    {
        public RPCTickerUserGenerateTokenRequest() : base("ticker/generatetoken") {
        }
        //--------------------------------------------------------------------------------
    }
}
