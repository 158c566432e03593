/*
 * Response for ticker token generation whose payload is a string result.
 */
namespace telvelio.shared.RPC
{
     class RPCTickerUserGenerateTokenResponse : RPCResponse<StringResult>
    {
    }
}
