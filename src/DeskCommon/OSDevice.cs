using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace G.DeskCommon
{
    /// <summary>
    /// The PC's network adapters: the enabled one that has an IPv4 address identifies the agent.
    /// </summary>
    public static class OSDevice
    {
        public static string GetNetCardMAC()
        {
            var adapter = EnabledAdapter();
            return adapter == null ? string.Empty : adapter.GetPhysicalAddress().ToString();
        }

        public static string GetCurrentEnabledIP()
        {
            var adapter = EnabledAdapter();
            return adapter == null ? string.Empty : IPv4(adapter).ToString();
        }

        public static string[] GetAllNetCardMac()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString()).ToArray();
        }

        private static NetworkInterface EnabledAdapter()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && IPv4(n) != null);
        }

        private static IPAddress IPv4(NetworkInterface adapter)
        {
            return adapter.GetIPProperties().UnicastAddresses.Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
