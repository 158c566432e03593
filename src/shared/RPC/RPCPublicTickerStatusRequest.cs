/*
 * Request for a ticker's status through the public API. It needs only an API token, and HasError
 * reports an error when that token is null or empty.
 */
namespace telvelio.shared.RPC
{
    internal class RPCPublicTickerStatusRequest : RPCRequest
    {
        public string apitoken = string.Empty;


        public RPCPublicTickerStatusRequest() : base("public/v1/tickerstatus")
        { }


        public override RPCError HasError()
        {
            RPCError err = null;

            if (string.IsNullOrEmpty (this.apitoken))
                RPCError.AddError(ref err, "apitoken", "apitoken is missing");

            return err;
        }
    }
}
