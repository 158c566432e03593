using System;
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
    /// <summary>
    /// Holds one value per error code. Adding the same code again replaces its value.
    /// </summary>
    internal class RPCError : IPackable
    {
        public Dictionary<string, string> Codes = new Dictionary<string, string>();

        public RPCError()
        {
        }

        public RPCError(string code, string value = "")
        {
            this.AddError(code, value);
        }

        public void AddError(string code, string value = "")
        {
            this.Codes[code] = value;
        }

        /// <summary>
        /// Creates the error object lazily, so a null reference means no errors and callers can
        /// test with a null check.
        /// </summary>
        public static void AddError(ref RPCError error, string code, string value = "")
        {
            if (error == null)
                error = new RPCError();
            error.AddError(code, value);
        }

        public void Pack(PackWriter writer)
        {
            writer.Write(Codes, PackWriter.String, PackWriter.String);
        }

        public void UnPack(PackReader reader)
        {
            this.Codes = reader.ReadDict(PackReader.String, PackReader.String);
        }
    }
}
