/*
 * Request for an upload server's status. It carries only an auth token, written after the base
 * request fields and read back in the same order.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadServerStatusRequest : RPCRequest
    {
        public RPCAuthToken Token;

        public RPCUploadServerStatusRequest() : base("upload/status")
        {}


        public override void Pack(PackWriter writer)
        {
            base.Pack(writer);

            writer.WriteEx<RPCAuthToken>(Token);
        }

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);

            reader.Read<RPCAuthToken>(out Token);
        }
    }
}
