/*
 * Changes a ticker user's settings via "ticker/userupdate", sending the user record and a map of
 * field names to new string values after the base fields. Role is the only field name that
 * HasError accepts, and its value must be one of the ticker user role strings.
 */
using System;
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
    class RPCTickerUserUpdateRequest : RPCTickerRequestBase
    {
        public const string RoleField = "Role";

        public RPCTickerUser TickerUser;

        public Dictionary<string, string> Values = new Dictionary<string, string>();
        //--------------------------------------------------------------------------------

        public RPCTickerUserUpdateRequest() : base("ticker/userupdate") {
        }
        //--------------------------------------------------------------------------------

        public static Dictionary<string, string> NewValues() {
            return new Dictionary<string, string>();
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            var error = base.HasError();
            // Base errors do not stop this check. A null TickerUser adds BadRequest and skips the
            // map; otherwise every entry is checked.
            if (TickerUser == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
            } else {
                // For example, {"Role":"wrtr"} passes, while {"Role":"owner"} or {"Name":"x"} each
                // add BadRequest.
                foreach (var pair in Values) {
                    var field = pair.Key;
                    var value = pair.Value;

                    if (field == RoleField) {
                        if (!RPCTickerUser.IsRole(value)) {
                            RPCError.AddError(ref error, RPCError.BadRequest);
                        }
                    } else {
                        RPCError.AddError(ref error, RPCError.BadRequest);
                    }
                }
            }
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer) {
            base.Pack(writer);
            // TickerUser comes before Values, and UnPack reads them in that order.
            writer.WriteEx(TickerUser);
            writer.Write(Values, PackWriter.String, PackWriter.String);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader) {
            base.UnPack(reader);
            TickerUser = reader.ReadObjectEx<RPCTickerUser>();
            Values = reader.ReadDict<string, string>(PackReader.String, PackReader.String, true);
        }
        //--------------------------------------------------------------------------------
    }
}
