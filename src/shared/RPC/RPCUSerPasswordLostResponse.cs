/*
 * Response for the password lost call whose payload is a password lost result.
 */
namespace telvelio.shared.RPC
{
     class RPCUSerPasswordLostResponse : RPCResponse<RPCUserPasswordLostResult>
    {
    }
}
