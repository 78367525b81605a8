// Stand-in for the ManagedNativeWifi package (the Native Wifi API of Windows), which is not served here.
// It reads the radio from the environment: WIFI_NETWORKS lists the networks in range as
// "ssid,bssid,rssi" entries split by ';', and WIFI_CONNECTED names the connected SSID.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagedNativeWifi
{
    public record BssNetwork(string Ssid, string Bssid, int Rssi);

    public record AvailableNetworkGroup(IEnumerable<BssNetwork> BssNetworks);

    public static class NativeWifi
    {
        public static IEnumerable<AvailableNetworkGroup> EnumerateAvailableNetworkGroups()
        {
            return (Environment.GetEnvironmentVariable("WIFI_NETWORKS") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(entry => entry.Split(','))
                .Select(parts => new BssNetwork(parts[0], parts[1], int.Parse(parts[2])))
                .GroupBy(n => n.Ssid)
                .Select(g => new AvailableNetworkGroup(g.ToList()));
        }

        public static IEnumerable<string> EnumerateConnectedNetworkSsids()
        {
            var ssid = Environment.GetEnvironmentVariable("WIFI_CONNECTED");
            return string.IsNullOrEmpty(ssid) ? new string[] { } : new[] { ssid };
        }
    }
}
