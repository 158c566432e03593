/*
 * Holds the API version as a constant, and an app version that starts at 0 and can be changed at
 * run time.
 */
namespace telvelio.shared.RPC
{
    internal class RPCVersion
    {
        public const ushort ApiVersion = 2;
        public static ushort AppVersion = 0;
    }
}
