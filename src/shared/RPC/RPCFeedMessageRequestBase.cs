/*
 * Base for requests that address one message. After the ticker request fields, it packs the time
 * key, feed id and message id in that order. It adds no validation of its own, so these ids are
 * not checked here.
 */
namespace telvelio.shared.RPC
{
    internal class RPCFeedMessageRequestBase : RPCTickerRequestBase
    {
        public int TimeKey;
        public long FeedId;
        public long MessageId;

        public RPCFeedMessageRequestBase(string path) : base(path)
        { }

        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);
            writer.Write(TimeKey);
            writer.Write(FeedId);
            writer.Write(MessageId);
        }
        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
        
            reader.Read(out TimeKey);
            reader.Read(out FeedId);
            reader.Read(out MessageId);
        }
    }
}
