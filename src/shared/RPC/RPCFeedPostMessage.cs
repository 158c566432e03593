/*
 * Validates and packs a message posted to a feed. After the base fields, it writes the feed id,
 * title, text, link, image and image credit.
 */
using System;

namespace telvelio.shared.RPC
{
    internal class RPCFeedPostMessageRequest : RPCTickerRequestBase
    {
        /// <summary>
        /// This limit applies to Message.Length, counted in UTF-16 code units, not in UTF-8 bytes
        /// as in the feed name check.
        /// </summary>
        public static readonly int MaxLength = 4000;

        public long FeedId;
        public string Title;
        public string Message;
        public string Url;
        public RPCMedia Image;
        public string ImageCopyright;

        public RPCFeedPostMessageRequest() : base(PathInfo.FeedPostMessage)
        { }

        public override RPCError HasError()
        {
            RPCError error = base.HasError();
            if (error != null)
                return error;

            // The checks are chained, so at most one BadRequest is added. It is added for a feed
            // id of 0 or below, for blank or whitespace-only text, or for text over 4000
            // characters. Title, Url and Image are not checked.
            if (FeedId <= 0)
                RPCError.AddError(ref error, ErrorCode.BadRequest, String.Empty);
            else if (String.IsNullOrWhiteSpace(Message))
                RPCError.AddError(ref error, ErrorCode.BadRequest, String.Empty);
            else if (Message.Length > MaxLength)
                RPCError.AddError(ref error, ErrorCode.BadRequest, String.Empty);

            return error;
        }
        /// <summary>
        /// UnPack must read the fields in exactly this write order.
        /// </summary>
        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);
        
            writer.Write(FeedId);
            writer.Write(Title);
            writer.Write(Message);
            writer.Write(Url);
            writer.WriteEx(Image);
            writer.Write(ImageCopyright);
        }
        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);

            FeedId = reader.ReadInt64();
            Title = reader.ReadString();
            Message = reader.ReadString();
            Url = reader.ReadString();
            Image = reader.ReadObjectEx<RPCMedia>();
            ImageCopyright = reader.ReadString();
        }
    }

    internal class RPCFeedPostMessageResponse : RPCBoolResponse
    {
        public RPCFeedPostMessageResponse()
        {
        }
    }
}
