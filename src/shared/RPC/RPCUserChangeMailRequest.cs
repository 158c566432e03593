/*
 * Sends a new mail address via "user/changemail" after the session request fields, reusing the
 * mail check from the create request.
 */
namespace telvelio.shared.RPC
{
    class RPCUserChangeMailRequest : RPCUserSessionRequestBase
    {
        public string NewMail;

        public RPCUserChangeMailRequest() : base("user/changemail") {
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);
            writer.Write(NewMail);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
            // Reads the string Pack wrote at this position.
            reader.Read(out NewMail);
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            var error = base.HasError();
            // The mail check runs even when the base check failed. An empty new address passes,
            // because CheckMail accepts empty input.
            RPCUserCreateRequest.CheckMail(ref error, NewMail);
            return error;
        }
        //--------------------------------------------------------------------------------
    }
}
