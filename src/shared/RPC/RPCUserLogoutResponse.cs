/*
 * Response for user logout whose payload is a boolean result.
 */
namespace telvelio.shared.RPC
{
     class RPCUserLogoutResponse : RPCResponse<BoolResult>
    {
    }
}
