/*
 * Response for user token generation whose payload is a long result.
 */
namespace telvelio.shared.RPC
{
     class RPCUserGenerateTokenResponse : RPCResponse<LongResult>
    {
    }
}
