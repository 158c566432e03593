/*
 * Collects error codes in a dictionary keyed by ErrorCode name, each with an optional detail
 * value. Adding the same code again replaces its value. The static AddError creates the error on
 * first use, so validators can start from null and return null when nothing failed. SetException
 * records exception details next to a connection error code. Only Codes is packed, so Code,
 * Comment, Request and Payload are not carried over.
 */
using System;
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
    internal class RPCError : ErrorCode, IPackable
    {
        public Dictionary<string, string> Codes = new Dictionary<string, string>();

        /// <summary>
        /// A failed transport (set by Client) is kept as a connection error code with the error
        /// type as its value, so the response reports it through HasConnectionError.
        /// </summary>
        public string ErrorType
        {
            get { return Codes.ContainsKey(ConnectionError) ? Codes[ConnectionError] : null; }
            set { AddError(ConnectionError, value); }
        }
        public int Code;
        public string Comment;
        public string Request;
        public string Payload;

        public RPCError()
        {
        }

        public RPCError(string code, string value = "")
        {
            this.AddError(code, value);
        }

        public void AddError(string code, string value = "")
        {
            // For example, AddError(NameToLong, "31") followed by AddError(NameToLong, "") leaves
            // one entry whose value is empty.
            this.Codes[code] = value;
        }

        public static void AddError(ref RPCError error, string code, string value = "")
        {
            if (error == null)
                error = new RPCError();
            error.AddError(code, value);
        }

        public void SetException(string message, string errorType, int code, string request)
        {
            ErrorType = errorType;
            Code = code;
            Comment = message;
            Request = request;
        }

        public void SetException(Exception ex, string errorType)
        {
            SetException(ex.Message, errorType, 0, null);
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
