/*
 * Request for "ticker/revoketoken" that sends only the inherited session, user id and ticker id.
 */
namespace telvelio.shared.RPC
{
     class RPCTickerUserRevokeTokenRequest : RPCTickerRequestBase
    {
        public RPCTickerUserRevokeTokenRequest() : base("ticker/revoketoken") {
        }
        //--------------------------------------------------------------------------------
    }
}
