/*
 * Self-hosts an ASP.NET Web API server on localhost. Caller routes are applied first, followed by
 * a CORS message handler, a fixed Util/Version route and a general controller/action route. Start
 * applies only the built-in routes if none have been mapped.
 */
using System;
using System.Web.Http;
using System.Web.Http.SelfHost;

namespace LocalService.Service.WebApi
{
    public class WebApiBootstrap
    {
        private HttpSelfHostServer httpServer;

        public WebApiBootstrap(string port)
        {
            HttpSelfHostConfiguration config = new HttpSelfHostConfiguration(string.Format("https://localhost:{0}",port));
            httpServer = new HttpSelfHostServer(config);
        }

        public void ConfigRoutes(Action<HttpRouteCollection> routeConfig)
        {
            if (routeConfig != null)
            {
                routeConfig(httpServer.Configuration.Routes);
            }
            httpServer.Configuration.MessageHandlers.Add(new CrosHandler());
            httpServer.Configuration.Routes.MapHttpRoute("GetVersion", "Util/Version", new { controller = "Util", action = "GetVersion" });
            // For example, Util/Echo/5 fills id with 5 and namespaces with "", while id may be
            // omitted.
            httpServer.Configuration.Routes.MapHttpRoute("DefaultApi", "{controller}/{action}/{id}/{namespaces}", new { id = RouteParameter.Optional, namespaces = "" });
        }

        public void Start()
        {
            // Treats an empty route table as unconfigured, so ConfigRoutes is expected to run at
            // most once before Start.
            if (httpServer.Configuration.Routes.Count == 0)
            {
                this.ConfigRoutes(null);
            }
            // Blocks until the listener is open, so any startup failure surfaces here.
            httpServer.OpenAsync().Wait();
        }

        public void Stop()
        {
            // Only starts the close and does not await it, so Stop returns before the server has
            // finished closing.
            httpServer.CloseAsync();
        }
    }
}
