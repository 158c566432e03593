/*
 * Holds a session identifier as one byte array that is packed and unpacked as a single field, and
 * reports whether that array has the required length.
 */
namespace telvelio.shared.RPC
{
    class RPCSession : IPackable
    {
        public byte[] Id;

        //--------------------------------------------------------------------------------

        private readonly int SessionLength = 16;

        public RPCSession() {
        }
        //--------------------------------------------------------------------------------

        public bool Valid() {
            // Valid only when Id is set and exactly 16 bytes long; a null array, or an array of
            // any other length such as 0 or 32 bytes, is invalid.
            return Id != null && Id.Length == SessionLength;
        }
        //--------------------------------------------------------------------------------

        public virtual void Pack(PackWriter writer)
        {
            writer.Write(Id);
        }
        //--------------------------------------------------------------------------------

        public virtual void UnPack(PackReader reader)
        {
            Id = reader.ReadBytes();
        }
        //--------------------------------------------------------------------------------
    }
}
