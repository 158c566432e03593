/*
 * Requests deletion of a feed by id, packing the id after the base fields and reading it back in
 * the same order. The response carries a ticker.
 */
using System;

namespace telvelio.shared.RPC
{
    internal class RPCFeedDeleteRequest : RPCTickerRequestBase
    {
        public long FeedId;

        public RPCFeedDeleteRequest() : base(PathInfo.FeedDelete)
        {
        }

        public override RPCError HasError()
        {
            RPCError error = base.HasError();
            if (error != null)
                return error;
            // Only the unset default of 0 is rejected here. Base errors are returned first and
            // skip this check.
            if (FeedId == 0)
            {
                RPCError.AddError(ref error, ErrorCode.BadRequest, String.Empty);
                return error;
            }

            return error;
        }

        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);

            writer.Write(FeedId);
        }
        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);

            FeedId = reader.ReadInt64();
        }
    }

    internal class RPCFeedDeleteResponse : RPCResponse<RPCTickerEx>
    {
        public RPCFeedDeleteResponse()
        {
        }
    }
}
