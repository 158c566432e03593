/*
 * Response to the upload server status request, carrying RPCUploadServerStatus.
 */
namespace telvelio.shared.RPC
{
    internal class RPCUploadServerStatusResponse : RPCResponse<RPCUploadServerStatus>
    {
        public RPCUploadServerStatusResponse() : base()
        {}
    }
}
