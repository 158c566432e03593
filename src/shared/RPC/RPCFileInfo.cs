/*
 * Packs two strings, LocalFile and then FileName, and reads them back in the same order. Neither
 * value is checked.
 */
namespace telvelio.shared.RPC
{
    internal class RPCFileInfo : IPackable
    {
        public string LocalFile;
        public string FileName;

        public virtual void Pack(PackWriter writer)
        {
            writer.Write(LocalFile);
            writer.Write(FileName);
        }
        public virtual void UnPack(PackReader reader)
        {
            this.LocalFile = reader.ReadString();
            this.FileName = reader.ReadString();
        }
    }
}
