/*
 * A hosted background service that serves a signed device report over HTTP on localhost.
 * ExecuteAsync starts the listener and handles one request per loop pass. Each pass builds a
 * payload from the hardware ID, the Wi-Fi data, a VPN check and the public key, signs it with
 * SecurityHelper, and writes the payload plus its signature as JSON. After each request the loop
 * waits one second before accepting the next, and Dispose closes the listener.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Text;

namespace Pellaza.Service
{
    public class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        private readonly HttpListener _listener;
        private readonly string _url = "http://localhost:12180/";

        /// <summary>
        /// This is a name-based check: it returns true when an interface that is Up has tun, tap or
        /// vpn in its lowercased name or description, or wireguard or openvpn in its description.
        /// Any exception yields false.
        /// </summary>
        private bool IsVpnActive()
        {
            try
            {
                var nets = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                foreach (var net in nets)
                {
                    if (net.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        var desc = net.Description.ToLower();
                        var name = net.Name.ToLower();
                        if (desc.Contains("tun") || desc.Contains("tap") || desc.Contains("vpn") ||
                            name.Contains("tun") || name.Contains("tap") || name.Contains("vpn") ||
                            desc.Contains("wireguard") || desc.Contains("openvpn"))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        public Worker(ILogger<Worker> logger)
        {
            _logger = logger;
            _listener = new HttpListener();
            // HttpListener needs the prefix to end with a slash; listening begins only once
            // ExecuteAsync calls Start.
            _listener.Prefixes.Add(_url);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _listener.Start();
            
            while (!stoppingToken.IsCancellationRequested)
            {
                if (_logger.IsEnabled(LogLevel.Information))
                {
                    _logger.LogInformation("Worker running at: {time}", DateTimeOffset.Now);
                }

                // Handle one request at a time
                var context = await _listener.GetContextAsync().WaitAsync(stoppingToken);
                var response = context.Response;
                
                try
                {
                    // These headers let a page from any origin read the response. The request
                    // method is never checked, so every request, including OPTIONS, receives the
                    // full report.
                    response.Headers.Add("Access-Control-Allow-Origin", "*");
                    response.Headers.Add("Access-Control-Allow-Methods", "GET, OPTIONS");

                    var payload = new
                    {
                        timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        device_id = HardwareHelper.GetHardwareId(),
                        connected_network = WifiScanner.GetConnectedNetwork(),
                        nearby_networks = WifiScanner.GetNearbyNetworks(),
                        vpn_active = IsVpnActive(),
                        public_key = SecurityHelper.GetPublicKeyBase64()
                    };

                    // The signature covers the payload without a signature property. responseObj
                    // repeats the same property names and adds signature, so a client can remove
                    // signature, sort the top-level keys and verify the result against public_key.
                    var signature = SecurityHelper.SignPayload(payload);

                    var responseObj = new
                    {
                        timestamp = payload.timestamp,
                        device_id = payload.device_id,
                        connected_network = payload.connected_network,
                        nearby_networks = payload.nearby_networks,
                        vpn_active = payload.vpn_active,
                        public_key = payload.public_key,
                        signature = signature
                    };

                    var jsonResponse = JsonConvert.SerializeObject(responseObj);
                    var buffer = Encoding.UTF8.GetBytes(jsonResponse);

                    response.ContentType = "application/json";
                    response.ContentLength64 = buffer.Length;
                    await response.OutputStream.WriteAsync(buffer, 0, buffer.Length, stoppingToken);
                    response.Close();
                }
                catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                {
                    _logger.LogError(ex, "Failed to answer a request");
                    // For an HttpListenerException the status code is left as it is; any other
                    // error sets 500. In both cases Abort drops the connection.
                    if (ex is not HttpListenerException)
                    {
                        response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    }
                    response.Abort();
                }

                // Limits handling to at most one request per second, and cancellation during the
                // delay also ends the loop.
                await Task.Delay(1000, stoppingToken);
            }
        }

        public override void Dispose()
        {
            _listener?.Close();
            base.Dispose();
        }
    }
}
