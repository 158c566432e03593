/*
 * Internal upload request that adds an image URL, an auth token and a source string after the base
 * upload fields, in that order for both Pack and UnPack.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadMediaInternalRequest : RPCUploadImageRequestBase
    {
        public string ImageUrl;
        public RPCAuthToken Token;
        public string Source;

        
        public RPCUploadMediaInternalRequest() : base("upload/mediainternal")
        { }


        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);

            writer.Write (ImageUrl);
            writer.WriteEx<RPCAuthToken>(Token);
            writer.Write (Source);
        }

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);

            reader.Read(out ImageUrl);
            reader.Read<RPCAuthToken>(out Token);
            reader.Read(out Source);
        }
    }
}
