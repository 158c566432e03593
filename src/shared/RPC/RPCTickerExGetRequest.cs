/*
 * Request for "ticker/get" that sends only the inherited session, user id and ticker id.
 */
namespace telvelio.shared.RPC
{
     class RPCTickerExGetRequest : RPCTickerRequestBase
    {
        public RPCTickerExGetRequest() : base("ticker/get") {
        }
        //--------------------------------------------------------------------------------
    }
}
