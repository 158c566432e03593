/*
 * Sends a user id, a name and a numeric token to "user/passwordreset". It does not override
 * HasError, so only the base check applies.
 */
namespace telvelio.shared.RPC
{
    class RPCUserPasswordResetRequest : RPCRequest
    {
        public long UserId;
        public string Name;
        public long Token;

        public RPCUserPasswordResetRequest()
            : base("user/passwordreset") {
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            // The order UserId, Name, Token must match UnPack.
            base.Pack(writer);
            writer.Write(UserId);
            writer.Write(Name);
            writer.Write(Token);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            reader.Read(out UserId);
            reader.Read(out Name);
            reader.Read(out Token);
        }
        //--------------------------------------------------------------------------------
    }
}
