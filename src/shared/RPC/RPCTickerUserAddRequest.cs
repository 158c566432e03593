/*
 * Adds a named user with a role to a ticker via "ticker/useradd", appending the name and the role
 * after the base ticker request fields.
 */
namespace telvelio.shared.RPC
{
    class RPCTickerUserAddRequest : RPCTickerRequestBase
    {
        public string NewUser;

        public string Role;

        public RPCTickerUserAddRequest() : base("ticker/useradd") {
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError()
        {
            var error = base.HasError();
            // This runs even when the base check has already failed, so a base BadRequest and an
            // error from here can both be added. A blank name is reported first, and the role is
            // checked only when a name is present.
            if (string.IsNullOrWhiteSpace(NewUser))
            {
                RPCError.AddError(ref error, RPCError.NameToShortOrEmpty);
            }
            else if (!RPCTickerUser.IsRole(Role))
            {
                RPCError.AddError(ref error, RPCError.BadRequest);
            }
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            // NewUser is written before Role, and UnPack reads them in the same order.
            writer.Write(NewUser);
            writer.Write(Role);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            NewUser = reader.ReadString();
            Role = reader.ReadString();
        }
        //--------------------------------------------------------------------------------
    }
}
