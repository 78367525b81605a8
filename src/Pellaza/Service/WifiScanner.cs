/*
 * Reads Wi-Fi data through ManagedNativeWifi: the ten strongest visible access points, and the
 * SSID of a connected network. Each method swallows errors and returns an empty array or null
 * instead.
 */
using System.Linq;
using ManagedNativeWifi;

namespace Pellaza.Service
{
    public static class WifiScanner
    {
        public static object GetNearbyNetworks()
        {
            try
            {
                // Flattening the groups gives one entry per BSSID, so the same SSID can appear
                // more than once. Sorting by RSSI in descending order puts -40 before -70 and
                // keeps the ten strongest entries.
                return NativeWifi.EnumerateAvailableNetworkGroups()
                    .SelectMany(g => g.BssNetworks)
                    .Select(n => new { 
                        ssid = n.Ssid.ToString(), 
                        bssid = n.Bssid.ToString(), 
                        rssi = n.Rssi 
                    })
                    .OrderByDescending(n => n.rssi)
                    .Take(10)
                    .ToList();
            }
            catch
            {
                return new object[] { };
            }
        }

        public static object? GetConnectedNetwork()
        {
            try
            {
                // With several connections only the first SSID is kept; with none the result is
                // null.
                return NativeWifi.EnumerateConnectedNetworkSsids()
                    .Select(s => new { ssid = s.ToString() })
                    .FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }
    }
}
