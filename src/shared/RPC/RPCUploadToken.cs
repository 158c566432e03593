/*
 * Upload token made of a secret string, a ticker id and hash bytes. They are packed and unpacked
 * in that order, and both sides must keep it.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadToken : IPackable
    {
        public string Secret;
        public long TickerId;
        public byte[] Hash;

        
        public RPCUploadToken()
        {}


        public void Pack(PackWriter writer)
        {
            writer.Write(Secret);
            writer.Write(TickerId);
            writer.Write(Hash);
        }

        public void UnPack(PackReader reader)
        {
            reader.Read(out Secret);
            reader.Read(out TickerId);
            reader.Read(out Hash);
        }
    }
}
