/*
 * Removes a ticker user via "ticker/userremove", sending that user's record after the base ticker
 * request fields.
 */
namespace telvelio.shared.RPC
{
    class RPCTickerUserRemoveRequest : RPCTickerRequestBase
    {
        public RPCTickerUser RemovedUser;

        public RPCTickerUserRemoveRequest() : base("ticker/userremove") {
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError()
        {
            var error = base.HasError();
            // There is no early return after the base check, so a null RemovedUser adds BadRequest
            // even when the base has already reported one.
            if (RemovedUser == null){
                RPCError.AddError(ref error, RPCError.BadRequest);
            }
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            // Written with WriteEx and read back with ReadObjectEx at the same position.
            writer.WriteEx(RemovedUser);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            RemovedUser = reader.ReadObjectEx<RPCTickerUser>();
        }
        //--------------------------------------------------------------------------------
    }
}
