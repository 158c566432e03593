/*
 * Response for the ticker list call whose payload is a list of extended tickers.
 */
namespace telvelio.shared.RPC
{
     class RPCTickerListResponse : RPCResponse<ListResult<RPCTickerEx>>
    {
    }
}
