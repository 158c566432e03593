/*
 * Sends a list of longs as a new order, packed after the base fields with the long element writer
 * and read back the same way. It adds no validation beyond the base, and the response carries a
 * ticker.
 */
using System;
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
    internal class RPCFeedUpdateOrderRequest : RPCTickerRequestBase
    {
        public List<Int64> Order;

        public RPCFeedUpdateOrderRequest() : base(PathInfo.FeedUpdateOrder)
        {
        }

        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);

            writer.Write(Order, PackWriter.Long);
        }

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
            Order = reader.ReadList(PackReader.Long);
        }
    }

    internal class RPCFeedUpdateOrderResponse : RPCResponse<RPCTickerEx>
    {
        public RPCFeedUpdateOrderResponse()
        {
        }
    }
}
