/*
 * Request for "user/logout" that sends only the session request fields.
 */
namespace telvelio.shared.RPC
{
    class RPCUserLogoutRequest : RPCUserSessionRequestBase
    {
        public RPCUserLogoutRequest() : base("user/logout") {
        }
        //--------------------------------------------------------------------------------
    }
}
