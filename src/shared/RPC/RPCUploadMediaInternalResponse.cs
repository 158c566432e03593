/*
 * Internal media upload response: the stored RPCMedia, a separate MediaError, and the same cluster
 * fields as the image upload response.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadMediaInternalResponse : RPCResponse<RPCMedia>
    {
        public RPCError MediaError;

        public bool ClusterActive = true;
        public ushort NextClusterId = RPCMedia.InvalidClusterId;
        
        
        public RPCUploadMediaInternalResponse() : base()
        { }


        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);

            // On a base error nothing follows. Otherwise MediaError is written before the cluster
            // fields, and UnPack checks HasError the same way so both sides agree on the layout.
            if (HasError())
                return;

            writer.WriteEx<RPCError>(MediaError);
            
            writer.Write (ClusterActive);
            writer.Write (NextClusterId);
        }
        
        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);

            if (HasError())
                return;

            reader.Read<RPCError> (out MediaError);

            reader.Read (out ClusterActive);
            reader.Read (out NextClusterId);
        }
    }
}
