/*
 * Upload response whose result is the stored RPCMedia, plus whether the cluster is still active
 * and which cluster to use next.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadImageResponse : RPCResponse<RPCMedia>
    {
        public bool ClusterActive = true;
        public ushort NextClusterId = RPCMedia.InvalidClusterId;


        public RPCUploadImageResponse() : base()
        {}


        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);

            // When the base reports an error these fields are not written, and UnPack skips them
            // too. That leaves the defaults of true and InvalidClusterId.
            if (HasError())
                return;
            
            writer.Write (ClusterActive);
            writer.Write (NextClusterId);
        }
        
        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);

            if (HasError())
                return;

            reader.Read (out ClusterActive);
            reader.Read (out NextClusterId);
        }
    }
}
