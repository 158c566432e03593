/*
 * Sends a name or mail address to "user/passwordlost", appended after the base request fields.
 */
namespace telvelio.shared.RPC
{
    class RPCUserPasswordLostRequest : RPCRequest
    {
        // User can be a name or a mail address
        public string NameOrMail;

        public RPCUserPasswordLostRequest()
            : base("user/passwordlost") {
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            // Errors from the base are kept, and a null or empty NameOrMail adds BadRequest;
            // whitespace such as " " passes.
            var error = base.HasError();
            if (string.IsNullOrEmpty(NameOrMail)) {
                RPCError.AddError(ref error, RPCError.BadRequest);
            }
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            writer.Write(NameOrMail);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            // Reads the string Pack wrote at this position.
            reader.Read(out NameOrMail);
        }
        //--------------------------------------------------------------------------------
    }
}
