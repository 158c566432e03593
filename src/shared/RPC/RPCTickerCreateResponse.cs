/*
 * Response for ticker creation whose payload is an extended ticker.
 */
namespace telvelio.shared.RPC
{
     class RPCTickerCreateResponse : RPCResponse<RPCTickerEx>
    {
    }
}
