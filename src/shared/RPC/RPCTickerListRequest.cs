/*
 * Asks the "ticker/list" path for a user's tickers, sending a session and a user id after the base
 * request fields. Unlike the ticker request base, it carries no ticker id.
 */
namespace telvelio.shared.RPC
{
    class RPCTickerListRequest : RPCRequest
    {
        public RPCSession Session;

        public long UserId;
        //--------------------------------------------------------------------------------

        public RPCTickerListRequest() : base("ticker/list") {
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            RPCError error = null;
            // A user id of zero or below, or a missing session, gives BadRequest. The session's
            // own Id is not checked with Valid here.
            if (UserId <= 0 || Session == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            // The session is written with WriteEx before UserId, and UnPack must read them in this
            // order.
            writer.WriteEx(Session);
            writer.Write(UserId);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            Session = reader.ReadObjectEx<RPCSession>();
            UserId = reader.ReadInt64();
        }
        //--------------------------------------------------------------------------------
    }
}
