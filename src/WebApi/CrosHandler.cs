/*
 * Answers a browser's OPTIONS preflight itself with 200, without calling the inner handler, and
 * passes every other request on. It then adds the same three CORS headers to each response, the
 * preflight answer included, so a page from any origin may call the Web API.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LocalService.Service.WebApi
{
    /// <summary>
    /// 跨域处理：浏览器的OPTIONS预检请求直接应答，每个应答都带上CORS头
    /// </summary>
    public class CrosHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = request.Method == HttpMethod.Options
                ? new HttpResponseMessage(HttpStatusCode.OK)
                : await base.SendAsync(request, cancellationToken);
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
            response.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Accept");
            return response;
        }
    }
}
