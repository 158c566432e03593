/*
 * Packs a secret string and then a date, and reads them back in the same order. Secret starts as
 * an empty string.
 */
using System;

namespace telvelio.shared.RPC
{
    internal class RPCAuthToken : IPackable
    {
        public string Secret = String.Empty;
        public DateTime Date;

        public void Pack(PackWriter writer)
        {
            writer.Write(Secret);
            writer.Write(Date);
        }

        public void UnPack(PackReader reader)
        {
            reader.Read(out Secret);
            reader.Read(out Date);
        }
    }
}
