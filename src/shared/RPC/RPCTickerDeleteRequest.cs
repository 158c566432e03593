/*
 * Request for "ticker/delete" that sends only the inherited session, user id and ticker id.
 */
namespace telvelio.shared.RPC
{
    class RPCTickerDeleteRequest : RPCTickerRequestBase
    {
        public RPCTickerDeleteRequest() : base("ticker/delete") {
        }
        //--------------------------------------------------------------------------------
    }
}
