/*
 * Shared base for ticker calls that carry a session, a user id and a ticker id after the base
 * request fields; each subclass supplies only its path. HasError requires all three values. Pack
 * and UnPack write them in a fixed order that subclasses extend by calling base first.
 */
namespace telvelio.shared.RPC
{
    class RPCTickerRequestBase : RPCRequest
    {
        public RPCSession Session;

        public long UserId;

        public long TickerId;

        //--------------------------------------------------------------------------------

        public RPCTickerRequestBase(string path) : base(path) {
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            RPCError error = null;
            // Ids must be positive. Zero, a negative id or a null session returns one BadRequest.
            if (TickerId <= 0 || UserId <= 0 || Session == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void OnSend() {
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            // Wire order is base fields, session, user id, ticker id; subclasses append their own
            // fields after these.
            writer.WriteEx(Session);
            writer.Write(UserId);
            writer.Write(TickerId);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            Session = reader.ReadObjectEx<RPCSession>();
            UserId = reader.ReadInt64();
            TickerId = reader.ReadInt64();
        }
        //--------------------------------------------------------------------------------
    }
}
