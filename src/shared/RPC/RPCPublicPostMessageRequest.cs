/*
 * Request for posting a message to a feed with an API token. It carries validation of its fields
 * and a helper that turns a hex token into bytes.
 */
using System;

namespace telvelio.shared.RPC
{
    internal class RPCPublicPostMessageRequest : RPCRequest
    {
        public string apitoken = string.Empty;
        public long feedid;
        public string title = string.Empty, message = string.Empty, link = string.Empty, imageurl = string.Empty, imagecredits = string.Empty;


        public RPCPublicPostMessageRequest() : base("public/v1/postmessage")
        {  }


        public override RPCError HasError()
        {
            RPCError err = null;

            if (string.IsNullOrEmpty(this.apitoken))
                RPCError.AddError(ref err, "apitoken", "apitoken is missing");

            if (this.feedid <= 0)
                RPCError.AddError(ref err, "feedid", "feedid is missing");

            if (string.IsNullOrEmpty(this.message))
                RPCError.AddError(ref err, "message", "message missing");
            
            // Returns before the length check when a required field is missing, so message is
            // never null when its Length is read.
            if (err != null)
                return err;


            // The length limit is the one defined for feed posts in RPCFeedPostMessageRequest.
            if (this.message.Length > RPCFeedPostMessageRequest.MaxLength)
                RPCError.AddError(ref err, "message", "message too long, max. " + RPCFeedPostMessageRequest.MaxLength + " characters");

            if (!string.IsNullOrWhiteSpace(this.imageurl))
            {
                try
                {
                    var uri = new Uri (this.imageurl);
                    // A scheme other than http or https is raised as an exception so it shares the
                    // catch with unparsable URLs: both are logged and reported as an invalid
                    // imageurl.
                    if (uri.Scheme != "http" && uri.Scheme != "https")
                        throw new Exception();
                }
                catch (Exception ex)
                {
                    system.EH.Handle (ex, this.GetType());
                    RPCError.AddError(ref err, "imageurl", "imageurl is invalid");
                }
            }

            return err;
        }


        public static byte[] ConvertUserToken (string apitoken)
        {
            // The token must be 36 hex characters, giving 18 bytes. Any other length, or text that
            // FromHex rejects, returns null.
            apitoken = apitoken.ToUpper();

            if (apitoken.Length != 36)
                return null;

            var data = default(byte[]);

            try
            {
                data = Helper.FromHex (apitoken);
            }
            catch (Exception ex)
            {
                system.EH.Handle (ex, typeof (RPCPublicPostMessageRequest));
                return null;
            }

            if (data.Length != 18)
                return null;


            return data;
        }
    }
}
