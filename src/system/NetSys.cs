using System.Linq;
using System.Net.NetworkInformation;

namespace telvelio.system
{
    /// <summary>
    /// Network reachability: true while any network interface, loopback included, is up.
    /// </summary>
    internal static class NetSys
    {
        public static bool IsReachable()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up);
        }
    }
}
