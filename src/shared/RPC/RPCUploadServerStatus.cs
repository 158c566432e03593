/*
 * Status of an upload server: whether it is active and its available disk space as an int, packed
 * in that order.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadServerStatus : IPackable
    {
        public bool Active;
        public int AvailableDiskSpace;


        public RPCUploadServerStatus()
        {}


        public void Pack(PackWriter writer)
        {
            writer.Write(Active);
            writer.Write(AvailableDiskSpace);
        }

        public void UnPack(PackReader reader)
        {
            reader.Read(out Active);
            reader.Read(out AvailableDiskSpace);
        }
    }
}
