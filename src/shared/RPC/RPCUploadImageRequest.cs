/*
 * Image upload request that adds token bytes and the image data after the fields of
 * RPCUploadImageRequestBase.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadImageRequest : RPCUploadImageRequestBase
    {
        public byte[] TokenData;
        /// <summary>
        /// The image itself: read from the first file info when packed.
        /// </summary>
        public byte[] Data;

        
        public RPCUploadImageRequest() : base("upload/image")
        { }

        public override RPCError HasError()
        {
            var err = base.HasError();

            // A missing token makes the request invalid even when the base checks pass. The error
            // it adds has an empty message.
            if (TokenData == null)
                RPCError.AddError(ref err, "BadRequest", string.Empty);

            return err;
        }


        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);
            writer.Write (TokenData);
            // When Files has an entry, the first file is read from disk at pack time, so it must
            // still exist then. Otherwise Data is written.
            writer.Write(Files != null && Files.Count > 0 ? System.IO.File.ReadAllBytes(Files[0].LocalFile) : Data);
        }

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
            reader.Read(out TokenData);
            reader.Read(out Data);
        }
    }
}
