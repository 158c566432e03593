/*
 * Carries a new extended ticker to the "ticker/create" path and validates it before it is sent.
 * HasError requires a session and a ticker, then checks the ticker name by its UTF-8 byte length
 * and the identifier by its length and character set. The static checks are public and are reused
 * by the ticker update request. Each check passes the same error reference to AddError.
 */
using System;
using System.Linq;
using System.Text;

namespace telvelio.shared.RPC
{
    class RPCTickerCreateRequest : RPCTickerRequestBase
    {
        public RPCTickerEx Ticker;

        public RPCTickerCreateRequest() : base("ticker/create") {
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            RPCError error = null;
            // A missing session or ticker gives BadRequest at once, and the name and identifier
            // checks are skipped. Unlike the base class, TickerId and UserId are not checked here.
            if (Session == null || Ticker == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            CheckName(ref error, Ticker.Name);
            CheckIdentifier(ref error, Ticker.Identifier);
            return error;
        }
        //--------------------------------------------------------------------------------

        public static bool IdentifierHasInvalidCharacters(string identifier) {
            if (string.IsNullOrWhiteSpace(identifier)) {
                return true;
            }
            // Only lowercase ASCII letters, digits and the underscore pass: "my_id2" is valid,
            // while "My_id" fails on 'M'.
            return !identifier.ToCharArray().All(c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || (c == '_'));
        }

        /// <summary>
        /// Lowercases each character and drops anything outside a–z, 0–9 and underscore, so "My
        /// Ticker-1" becomes "myticker1". Blank input gives an empty string, and the result can
        /// still be shorter than the 2 characters CheckIdentifier requires.
        /// </summary>
        public static string ToValidIdentifier(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;
            var result = string.Empty;
            foreach (var ch in text)
            {                
                var c = char.ToLower(ch);
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || (c == '_'))
                    result += c;
            }            
            return result;
        }
        //--------------------------------------------------------------------------------

        public static void CheckName(ref RPCError error, string name) {
            // Name length is counted in UTF-8 bytes, not in characters, and must be 2 to 31 bytes;
            // a single "ä" takes 2 bytes and meets the minimum. The string argument passes the
            // limit along with the error.
            if (string.IsNullOrEmpty(name) || Encoding.UTF8.GetByteCount(name) < 2) {
                RPCError.AddError(ref error, RPCError.NameToShortOrEmpty, "2");
            } else if (Encoding.UTF8.GetByteCount(name) > 31) {
                RPCError.AddError(ref error, RPCError.NameToLong, "31");
            }
        }
        //--------------------------------------------------------------------------------

        public static void CheckIdentifier(ref RPCError error, string identifier) {
            // Length here counts characters. A too-short identifier returns early, while a
            // too-long one still goes on to the character check, so it can get two errors; "AB"
            // passes the length rule but fails on its characters.
            if (string.IsNullOrEmpty(identifier) || identifier.Length < 2) {
                RPCError.AddError(ref error, RPCError.IdentifierToShortOrEmpty, "2");
                return;
            } else if (identifier.Length > 31) {
                RPCError.AddError(ref error, RPCError.IdentifierToLong, "31");
            } 
            if (IdentifierHasInvalidCharacters(identifier)) {
                RPCError.AddError(ref error, RPCError.IdentifierInvalidCharacters);
            }
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            // The ticker follows the base fields, and UnPack reads it with ReadObjectEx at the
            // same position.
            writer.WriteEx(Ticker);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            Ticker = reader.ReadObjectEx<RPCTickerEx>();
        }
        //--------------------------------------------------------------------------------
    }
}
