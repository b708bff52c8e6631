// Stand-in for Microsoft.Maui.Networking.Connectivity (MAUI Essentials) on the Linux desktop:
// reports Internet when the system has a network interface that is up, None otherwise.
using System.Net.NetworkInformation;

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
    }
}
