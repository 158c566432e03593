/*
 * Checks a numeric user token together with an auth token via "user/checktoken", writing them in
 * that order after the base fields. HasError does not call the base check.
 */
namespace telvelio.shared.RPC
{
    class RPCUserCheckTokenRequest : RPCRequest
    {
        public long userToken;

        public RPCAuthToken authToken;

        public RPCUserCheckTokenRequest() : base("user/checktoken") {
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            RPCError error = null;
            // A null auth token gives BadRequest at once. A negative user token does too, while
            // zero is accepted.
            if (authToken == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            if (userToken < 0) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            writer.Write(userToken);
            // userToken comes before authToken, and UnPack reads them in that order.
            writer.WriteEx(authToken);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            reader.Read(out userToken);
            reader.Read(out authToken);
        }
        //--------------------------------------------------------------------------------
    }
}
