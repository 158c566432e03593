namespace telvelio.shared.RPC
{
    /// <summary>
    /// A file sent beside a request as multipart parts; it is not packed with the request.
    /// </summary>
    internal class RPCAttachment
    {
        public byte[] Data;
        public string ContentType;
        public string FileName;
        public string MD5;
    }
}
