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
                var networks = NativeWifi.EnumerateAvailableNetworkGroups()
                    .SelectMany(g => g.BssNetworks)
                    .Select(n => new { 
                        ssid = n.Ssid.ToString(), 
                        bssid = n.Bssid.ToString(), 
                        rssi = (int)n.Rssi 
                    })
                    .OrderByDescending(n => n.rssi)
                    .Take(10)
                    .ToList();

                return networks;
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
                var connected = NativeWifi.EnumerateConnectedNetworkSsids()
                    .Select(s => new { ssid = s.ToString() })
                    .FirstOrDefault();

                return connected;
            }
            catch
            {
                return null;
            }
        }
    }
}
