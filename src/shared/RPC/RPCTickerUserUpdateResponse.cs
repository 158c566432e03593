/*
 * Response for updating a ticker user whose payload is an extended ticker.
 */
namespace telvelio.shared.RPC
{
     class RPCTickerUserUpdateResponse : RPCResponse<RPCTickerEx>
    {
    }
}
