/*
 * Result of a public post: the id of the new message, packed and unpacked as one 64-bit integer.
 */
namespace telvelio.shared.RPC
{
    internal class RPCPublicPostMessageResult : IPackable
    {
        public long messageid;


        public RPCPublicPostMessageResult()
        {}


        public void Pack (PackWriter writer)
        {
            writer.Write(messageid);
        }

        public void UnPack (PackReader reader)
        {
            messageid = reader.ReadInt64();
        }
    }
}
