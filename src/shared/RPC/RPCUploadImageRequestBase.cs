/*
 * Shared base for image upload requests: the target media type, option flags and image options,
 * written after the RPCRequest fields. Subclasses append their own fields after calling this Pack,
 * and UnPack must read everything back in the same order.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadImageRequestBase : RPCRequest
    {
        public telvelio.system.ImageOptions Options;
        public RPCMediaType TargetType = RPCMediaType.JPG;
        /// <summary>
        /// Asks for a small preview by default.
        /// </summary>
        public RPCMediaOptions TargetOptions = RPCMediaOptions.SMALLPREVIEW;


        public RPCUploadImageRequestBase(string path) : base (path)
        { }


        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);

            writer.Write((int)TargetType);
            writer.Write((int)TargetOptions);

            writer.WriteEx<telvelio.system.ImageOptions>(Options);
        }

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);

            TargetType = (RPCMediaType)reader.ReadInt32();
            TargetOptions = (RPCMediaOptions)reader.ReadInt32();

            reader.Read<telvelio.system.ImageOptions>(out Options);
        }
    }
}
