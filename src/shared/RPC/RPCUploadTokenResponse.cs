/*
 * Response holding raw upload token bytes, appended after the base response fields.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadTokenResponse : IRPCResponse
    {
        public byte[] TokenData;

        
        public RPCUploadTokenResponse()
        {}

        /// <summary>
        /// A response counts as having a result only when token bytes arrived.
        /// </summary>
        public override bool HasResult()
        {
            return TokenData != null;
        }


        public override void Pack(PackWriter writer)
        {
            base.Pack (writer);

            writer.Write (TokenData);
        }
        
        public override void UnPack(PackReader reader)
        {
            base.UnPack (reader);

            reader.Read(out TokenData);
        }
    }
}
