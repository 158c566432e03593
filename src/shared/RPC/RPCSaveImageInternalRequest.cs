/*
 * Internal request to save an image, sent with an auth token and the target media type. After the
 * base fields it writes the token and then the type as an int, and UnPack reads them back in the
 * same order.
 */
namespace telvelio.shared.RPC
{
    internal class RPCSaveImageInternalRequest : RPCRequest
    {
        public RPCAuthToken Token;
        public RPCMediaType MediaType = RPCMediaType.JPG;


        public RPCSaveImageInternalRequest() : base("upload/saveimage")
        { }


        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);

            writer.WriteEx<RPCAuthToken>(Token);
            writer.Write ((int)MediaType);
        }

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);

            reader.Read<RPCAuthToken>(out Token);
            MediaType = (RPCMediaType)reader.ReadInt32();
        }
    }
}
