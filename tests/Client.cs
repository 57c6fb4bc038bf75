/*
 * Plays a page against the running service. Ask sends one JSON command on a new WebSocket to port
 * 19235 and parses the reply, and Send makes HTTPS calls to port 19236. Card builds the request
 * both take, and LargestMac computes the address the service should report.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LocalService.Tests
{
    /// <summary>
    /// What a browser page does: WebSocket messages to port 19235 and HTTPS calls to port 19236.
    /// </summary>
    public static class Client
    {
        // The service's certificate is made by start.sh for this machine alone.
        private static readonly HttpClient http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true });

        public static JObject Card(string deviceType, int sector, string password = "ffffffffffff", string port = "0",
            string cardStr1 = null, string cardStr2 = null, string cardStr3 = null)
        {
            // Nulls are kept as JSON nulls; CardArea is the sector, or the track for the magnetic
            // reader.
            return JObject.FromObject(new { DeviceType = deviceType, CardPassword = password, Port = port, CardArea = sector, CardStr1 = cardStr1, CardStr2 = cardStr2, CardStr3 = cardStr3 });
        }

        public static JObject Ask(string type, object data = null)
        {
            // Each call uses its own connection for one command and one reply, and the single
            // 20-second token bounds connect, send, receive and close together.
            using (var socket = new ClientWebSocket())
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
            {
                socket.ConnectAsync(new Uri("ws://localhost:19235/"), timeout.Token).Wait();
                byte[] message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { type, Data = data }));
                socket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, timeout.Token).Wait();
                byte[] buffer = new byte[4096];
                // The reply has to come as one frame of at most 4096 bytes, since only this one
                // receive is parsed.
                WebSocketReceiveResult received = socket.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token).Result;
                socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", timeout.Token).Wait();
                return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
            }
        }

        public static HttpResponseMessage Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, "https://localhost:19236/" + path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            // A status other than success comes back as the response; it is not thrown.
            return http.SendAsync(request).Result;
        }

        public static JToken Json(HttpResponseMessage response)
        {
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The largest six-byte adapter address of this machine, as AA-BB-CC-DD-EE-FF.</summary>
        public static string LargestMac()
        {
            // A six-byte address prints as 12 hex digits, so the length test keeps only those, and
            // Max takes the greatest string. With no such adapter Max gives null and the Substring
            // below throws.
            string mac = NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress().ToString()).Where(a => a.Length == 12).Max();
            // Cuts the digits into six pairs joined by dashes, so 001122334455 becomes
            // 00-11-22-33-44-55.
            return string.Join("-", Enumerable.Range(0, 6).Select(i => mac.Substring(i * 2, 2)));
        }
    }
}
