// Stand-in for System.Web.Http.SelfHost's HttpSelfHostServer (Microsoft.AspNet.WebApi.SelfHost is not
// served here): System.Net.HttpListener takes the requests, each one goes through the Web API
// pipeline of HttpServer, and its response is written back.
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostServer : HttpServer
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Only the scheme and port of BaseAddress go into the listener prefix here, so any path in
        /// the base address is dropped, while the library's server listens under the full base
        /// address.
        /// </summary>
        public HttpSelfHostServer(HttpSelfHostConfiguration configuration) : base(configuration)
        {
            // "+" takes the port on every host name; a literal host name would refuse the others.
            listener.Prefixes.Add(string.Format("{0}://+:{1}/", configuration.BaseAddress.Scheme, configuration.BaseAddress.Port));
        }

        public Task OpenAsync()
        {
            listener.Start();
            Task.Run(Listen);
            return Task.FromResult(true);
        }

        public Task CloseAsync()
        {
            listener.Close();
            return Task.FromResult(true);
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            HttpListenerResponse output = context.Response;
            using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url))
            {
                request.Content = new StreamContent(context.Request.InputStream);
                foreach (string name in context.Request.Headers)
                {
                    string[] values = context.Request.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                }
                using (HttpResponseMessage response = await SendAsync(request, CancellationToken.None))
                {
                    output.StatusCode = (int)response.StatusCode;
                    foreach (var header in response.Headers)
                    {
                        output.AddHeader(header.Key, string.Join(", ", header.Value));
                    }
                    byte[] body = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync();
                    // Of the content headers, only Content-Type is copied in this stub; the
                    // library's server copies the others too.
                    if (response.Content != null && response.Content.Headers.ContentType != null)
                    {
                        output.ContentType = response.Content.Headers.ContentType.ToString();
                    }
                    output.ContentLength64 = body.Length;
                    output.OutputStream.Write(body, 0, body.Length);
                }
            }
            output.Close();
        }
    }
}
