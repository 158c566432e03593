/*
 * Sends changed ticker fields to "ticker/update" as a map from field name to string value.
 * AddValue fills the map. HasError first runs the base id and session checks and then validates
 * each entry. Pack writes the map after the base fields. Only the field names declared as
 * constants are accepted: Name and Identifier reuse the create request's rules, and the other
 * fields are accepted with any value.
 */
using System;
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
     class RPCTickerUpdateRequest : RPCTickerRequestBase
    {
        public const string NameField = "Name";
        public const string DescriptionField = "Description";
        public const string UrlField = "Url";
        public const string IdentifierField = "Identifier";
        public const string ImprintUrlField = "ImprintUrl";
        public const string CategoryField = "Category";
        public const string ImageField = "Image";
        public const string VisibilityField = "Visibility";

        /// <summary>
        /// Keys are the field name constants above, and every value is a string whatever the
        /// field's type.
        /// </summary>
        public Dictionary<string, string> Values = new Dictionary<string, string>();

        public RPCTickerUpdateRequest() : base("ticker/update") {
        }
        //--------------------------------------------------------------------------------

        public void AddValue(string field, string value) {
            // Recreates the map if it has been set to null.
            if (Values == null) {
                Values = new Dictionary<string, string>();
            }
            // Setting the same field twice keeps only the last value.
            Values[field] = value;
        }
        //--------------------------------------------------------------------------------

        public override RPCError HasError() {
            // A base failure is returned alone, so field checks run only when the ids and session
            // are present.
            var error = base.HasError();
            if (error != null) {
                return error;
            }
            if (Values == null) {
                RPCError.AddError(ref error, RPCError.BadRequest);
                return error;
            }
            foreach (var pair in Values) {
                var field = pair.Key;
                var value = pair.Value;

                // Name and Identifier get full validation; the fields listed after them are
                // accepted without looking at their values.
                if (field == NameField) {
                    RPCTickerCreateRequest.CheckName(ref error, value);
                } else if (field == IdentifierField) {
                    RPCTickerCreateRequest.CheckIdentifier(ref error, value);
                } else if(field == UrlField) {

                } else if (field == IdentifierField) {

                } else if (field == DescriptionField) {

                } else if (field == ImageField) {

                } else if (field == ImprintUrlField) {

                } else if (field == CategoryField) {
                } else if (field == VisibilityField) {
                } else {
                    // Any key not matched above, for example "Title", adds BadRequest with the key
                    // as its detail, and the remaining entries are still checked.
                    RPCError.AddError(ref error, RPCError.BadRequest, field);
                }
            }
            return error;
        }
        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);
            // The map is written with string writers for both keys and values, matching the
            // ReadDict call in UnPack.
            writer.Write(Values, PackWriter.String, PackWriter.String);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
            Values = reader.ReadDict<string, string>(PackReader.String, PackReader.String, true);
        }
        //--------------------------------------------------------------------------------
    }
}
