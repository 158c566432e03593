/*
 * Sends a new password via "user/changepassword" after the session request fields, and validates
 * it with the create request's password length rule.
 */
namespace telvelio.shared.RPC
{
    class RPCUserChangePasswordRequest : RPCUserSessionRequestBase
    {
        public string NewPassword;

        public RPCUserChangePasswordRequest() : base("user/changepassword") {
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);
            writer.Write(NewPassword);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
            // Reads the string Pack wrote at this position.
            reader.Read(out NewPassword);
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            var error = base.HasError();
            // This is added even after a base failure, so both errors can be present. The new
            // password must be 5 to 31 characters long.
            RPCUserCreateRequest.CheckPassword(ref error, NewPassword);
            return error;
        }
        //--------------------------------------------------------------------------------
    }
}
