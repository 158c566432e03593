/*
 * Logs a user in via "user/login" after the device request fields, applying the create request's
 * name and password rules to the supplied user.
 */
namespace telvelio.shared.RPC
{
    class RPCUserLoginRequest : RPCDeviceRequestBase
    {
        public RPCUser User;

        public RPCUserLoginRequest() : base("user/login") {
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            RPCError error = base.HasError();
            // A device-level error is returned alone, before the user is examined.
            if (error != null) {
                return error;
            }
            if (User == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            // Only name and password are checked here, not mail, and both checks run even if the
            // first fails.
            RPCUserCreateRequest.CheckName(ref error, User.Name);
            RPCUserCreateRequest.CheckPassword(ref error, User.Password);
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            writer.WriteEx(User);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            User = reader.ReadObjectEx<RPCUser>();
        }
        //--------------------------------------------------------------------------------
    }
}
