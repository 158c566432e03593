/*
 * Appends the user and session after the device request fields. Subclasses call base first in
 * Pack, UnPack and HasError and add their own work after it.
 */
namespace telvelio.shared.RPC
{
     /// <summary>
     /// Base for session calls: the device, user and session must all be set.
     /// </summary>
     class RPCUserSessionRequestBase : RPCDeviceRequestBase
    {
        public RPCUser User;

        public RPCSession Session;

        //--------------------------------------------------------------------------------

        public RPCUserSessionRequestBase(string path) : base(path) {
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            // Checks run in the order device, session, user, and the first failure is returned
            // alone, so this method adds at most one BadRequest. The session's Id is not checked
            // with Valid.
            RPCError error = base.HasError();
            if (error != null) {
                return error;
            }
            if (Session == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            if (User == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            // User comes before Session, and UnPack reads them in the same order.
            writer.WriteEx(User);
            writer.WriteEx(Session);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            User = reader.ReadObjectEx<RPCUser>();
            Session = reader.ReadObjectEx<RPCSession>();
        }
        //--------------------------------------------------------------------------------
    }
}
