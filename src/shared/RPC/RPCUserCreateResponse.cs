/*
 * Response for user creation whose payload is a user result.
 */
namespace telvelio.shared.RPC
{
     class RPCUserCreateResponse : RPCResponse<RPCUserResult>
    {
    }
}
