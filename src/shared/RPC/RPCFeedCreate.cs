/*
 * Validates and packs a request to create a feed, and provides name and prefix checks that the
 * feed update request reuses. Checks add codes to an error held by the caller, which stays null
 * when every check passes. HasError runs the base checks first and stops if they fail. The
 * response carries a ticker.
 */
using System;
using System.Text;

namespace telvelio.shared.RPC
{
    internal class RPCFeedCreateRequest : RPCTickerRequestBase
    {
        public RPCFeedEx Feed;

        public RPCFeedCreateRequest() : base(PathInfo.FeedCreate)
        { }

        public static void CheckName(ref RPCError error, string name)
        {
            // Length is counted in UTF-8 bytes. A null name or a single ASCII letter fails as too
            // short, while 16 two-byte letters make 32 bytes and exceed 31.
            if (name == null || Encoding.UTF8.GetByteCount(name) < 2)
                RPCError.AddError(ref error, ErrorCode.NameToShortOrEmpty, "2");
            else if (Encoding.UTF8.GetByteCount(name) > 31)
                RPCError.AddError(ref error, ErrorCode.NameToLong, "31");
        }
        public static void CheckPrefix(ref RPCError error, string prefix)
        {
            // A null prefix is allowed, and only the prefix's byte length is checked.
            if (prefix != null)
            {
                if (Encoding.UTF8.GetByteCount(prefix) > 31)
                    RPCError.AddError(ref error, ErrorCode.PrefixToLong, String.Empty);
            }
        }

        public override RPCError HasError()
        {
            RPCError error = base.HasError();
            if (error != null)
                return error;
            if (Feed == null)
            {
                RPCError.AddError(ref error, ErrorCode.BadRequest, String.Empty);
                return error;
            }

            // Both checks always run, so one request can report NameToShortOrEmpty or NameToLong
            // together with PrefixToLong.
            CheckName(ref error, Feed.Name);
            CheckPrefix(ref error, Feed.Prefix);

            return error;
        }
        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);

            writer.WriteEx(Feed);
        }
        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);

            Feed = reader.ReadObjectEx<RPCFeedEx>();
        }
    }

    internal class RPCFeedCreateResponse : RPCResponse<RPCTickerEx>
    {
        public RPCFeedCreateResponse()
        {
        }
    }
}
