/*
 * Sends a partial feed change as a map from field name to string value, checked against the same
 * rules as feed creation. Only keys named by the field constants pass validation. The response
 * carries a ticker.
 */
using System;
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
    internal class RPCFeedUpdateRequest : RPCTickerRequestBase
    {
        public long FeedId;
        /// <summary>
        /// Only the fields added here are packed. AddValue replaces an earlier value for the same
        /// field.
        /// </summary>
        public Dictionary<string, string> Values = new Dictionary<string, string>();

        public const string NameField = "Name";
        public const string PrefixField = "Prefix";
        public const string DescriptionField = "Description";
        public const string MatureContentField = "MatureContent";
        public const string BridgeTypeField = "BridgeType";
        public const string BridgeDataField = "BridgeData";

        public RPCFeedUpdateRequest() : base(PathInfo.FeedUpdate)
        {
        }

        public void AddValue(string field, string value)
        {
            if (Values == null)
                Values = new Dictionary<string, string>();
            Values[field] = value;
        }

        public override RPCError HasError()
        {
            RPCError error = base.HasError();
            if (error != null)
                return error;
            // The field checks run only for a positive feed id; a bad id returns before them.
            if (FeedId <= 0)
            {
                RPCError.AddError(ref error, ErrorCode.BadRequest, String.Empty);
                return error;
            }

            // Every entry is checked, so one request can report several codes. A key that is not
            // among the field constants adds BadRequest with the key as its value. Because
            // BadRequest is a single dictionary entry, several unknown keys report only one of
            // their names.
            foreach (var pair in Values)
            {
                string field = pair.Key;
                string value = pair.Value;

                // A null name fails as too short, so a name cannot be cleared through this
                // request. A null prefix or description passes.
                if (field == NameField)
                    RPCFeedCreateRequest.CheckName(ref error, value);
                else if (field == PrefixField)
                    RPCFeedCreateRequest.CheckPrefix(ref error, value);
                else if (field == DescriptionField)
                {
                    // Description length is counted in characters with a limit of 255, unlike the
                    // byte count used for names.
                    if (value != null && value.Length > 255)
                        RPCError.AddError(ref error, ErrorCode.DescriptionTooLong, "255");
                }
                else if (field == MatureContentField || field == BridgeTypeField || field == BridgeDataField)
                {
                    // No check needed
                }
                else
                    RPCError.AddError(ref error, ErrorCode.BadRequest, field);
            }
            return error;
        }

        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);
            writer.Write(FeedId);
            writer.Write(Values, PackWriter.String, PackWriter.String);
        }

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
            this.FeedId = reader.ReadInt64();
            this.Values = reader.ReadDict(PackReader.String, PackReader.String);
        }
    }

    internal class RPCFeedUpdateResponse : RPCResponse<RPCTickerEx>
    {
        public RPCFeedUpdateResponse()
        {
        }
    }
}
