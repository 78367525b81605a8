/*
 * Runs the built service as a separate process for every report request, feeding it a radio
 * through environment variables, then fetches the JSON report from port 12180 and stops the
 * process with SIGTERM. The tests check that the ten strongest networks are listed, the CORS
 * header, an ECDSA signature over the report's other fields, recovery after a client drops its
 * connection, and that the device key persists across runs but is regenerated when its file is
 * unreadable.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Pellaza.Service.Tests
{
    // Starts the built service as Program.cs joins it, with its own radio and its own device key folder.
    public class ServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder, while the
        /// service runs inside one test share it.
        /// </summary>
        private readonly string _dataHome = Directory.CreateTempSubdirectory().FullName;

        private async Task<(HttpResponseMessage Response, JObject Report)> RequestReport(string networks = "", string connected = "", bool dropFirst = false)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Pellaza.Service.dll"));
            start.Environment["WIFI_NETWORKS"] = networks;
            start.Environment["WIFI_CONNECTED"] = connected;
            start.Environment["XDG_DATA_HOME"] = _dataHome;
            using var service = Process.Start(start)!;
            try
            {
                using var client = new HttpClient();
                // Retries refused connections every 200 ms while the service starts; once attempt
                // reaches 100 the filter no longer matches and the error escapes.
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        if (dropFirst)
                        {
                            // A client that sends its request and resets the connection before the answer.
                            using var dropped = new TcpClient();
                            await dropped.ConnectAsync("localhost", 12180);
                            await dropped.GetStream().WriteAsync(Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: localhost\r\n\r\n"));
                            // A zero linger timeout makes disposal reset the connection rather
                            // than close it gracefully.
                            dropped.LingerState = new LingerOption(true, 0);
                            // Cleared only after the dropped request was sent, so a retry after a
                            // failed connect tries the drop again.
                            dropFirst = false;
                        }
                        var response = await client.GetAsync("http://localhost:12180/");
                        return (response, JObject.Parse(await response.Content.ReadAsStringAsync()));
                    }
                    catch (Exception e) when (e is HttpRequestException or SocketException && attempt < 100)
                    {
                        await Task.Delay(200);
                    }
                }
            }
            finally
            {
                // Past the worker's pause after a request, so it is waiting for the next one when told to stop.
                await Task.Delay(1500);
                Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                Assert.True(service.WaitForExit(10000), "the service did not stop");
            }
        }

        private static bool SignatureVerifies(JObject report)
        {
            var signature = Convert.FromBase64String((string)report["signature"]!);
            // Rebuilds the signed content: every property except signature, ordered by name and
            // serialized without whitespace as UTF-8, checked with the SubjectPublicKeyInfo key in
            // public_key and SHA-256.
            var signed = new JObject(report.Properties().Where(p => p.Name != "signature").OrderBy(p => p.Name));
            using var key = ECDsa.Create();
            key.ImportSubjectPublicKeyInfo(Convert.FromBase64String((string)report["public_key"]!), out _);
            return key.VerifyData(Encoding.UTF8.GetBytes(signed.ToString(Formatting.None)), signature, HashAlgorithmName.SHA256);
        }

        [Fact]
        public async Task ReportListsTheTenStrongestNetworksAndIsSigned()
        {
            // RSSI is -(90 - 3i), so Net1 is -87 and Net12 is -54; the ten strongest are Net3 to
            // Net12, expected strongest first from -54 down to -81.
            var networks = string.Join(";", Enumerable.Range(1, 12).Select(i => $"Net{i},00:00:00:00:00:{i:D2},-{90 - i * 3}"));

            var (response, report) = await RequestReport(networks, "Net7");

            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            var rssis = report["nearby_networks"]!.Select(n => (int)n["rssi"]!).ToList();
            Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => -(90 - i * 3)), rssis);
            Assert.Equal("Net7", (string?)report["connected_network"]!["ssid"]);
            Assert.True(SignatureVerifies(report));
        }

        [Fact]
        public async Task ServiceAnswersAfterAClientDropsItsRequest()
        {
            var (response, report) = await RequestReport(dropFirst: true);

            Assert.Equal(200, (int)response.StatusCode);
            Assert.True(SignatureVerifies(report));
        }

        [Fact]
        public async Task DeviceKeyIsKeptAcrossRestartsAndReplacedWhenUnreadable()
        {
            var first = (string?)(await RequestReport()).Report["public_key"];
            Assert.Equal(first, (string?)(await RequestReport()).Report["public_key"]);

            // Overwrites the saved key with unparsable text under the XDG data folder.
            File.WriteAllText(Path.Combine(_dataHome, "Pellaza", "device.key"), "not a key");
            var replaced = (await RequestReport()).Report;

            Assert.NotEqual(first, (string?)replaced["public_key"]);
            Assert.True(SignatureVerifies(replaced));
        }
    }
}
