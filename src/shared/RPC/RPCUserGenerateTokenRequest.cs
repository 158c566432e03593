/*
 * Request for "user/generatetoken" that sends only the session request fields.
 */
namespace telvelio.shared.RPC
{
    class RPCUserGenerateTokenRequest : RPCUserSessionRequestBase
    {
        public RPCUserGenerateTokenRequest() : base("user/generatetoken") {
        }
        //--------------------------------------------------------------------------------
    }
}
