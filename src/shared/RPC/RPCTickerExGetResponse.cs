/*
 * Response for the ticker get call whose payload is an extended ticker.
 */
namespace telvelio.shared.RPC
{
     class RPCTickerExGetResponse : RPCResponse<RPCTickerEx>
    {
    }
}
