/*
 * Reports the network type; GetNetworkType always returns 2, so IsCellularNetwork always returns
 * false.
 */
namespace FENNOREX.Network
{
    static class NetworkHelper
    {
        private static readonly object ms_lockObj = new object();

        public static bool IsCellularNetwork()
        {
            return GetNetworkType() == 1;
        }

        public static int GetNetworkType()
        {
            return 2;
        }
    }
}
