namespace telvelio.shared.RPC
{
     /// <summary>
     /// Response for the token check whose payload is a user record.
     /// </summary>
     class RPCUserCheckTokenResponse : RPCResponse<RPCUser>
    {
    }
}
