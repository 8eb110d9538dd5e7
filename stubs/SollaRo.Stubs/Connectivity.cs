// Stand-in for Xam.Plugin.Connectivity, which no registry here serves: IsConnected is answered
// from this machine's network interfaces, unless the device is put in airplane mode.
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        public static bool AirplaneMode { get; set; }

        public bool IsConnected => !AirplaneMode && NetworkInterface.GetAllNetworkInterfaces().Any(n =>
            n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
    }
}
