// Stand-in for System.Web.Http.SelfHost's HttpSelfHostConfiguration (Microsoft.AspNet.WebApi.SelfHost
// is not served here): the Web API configuration of a host listening at one base address.
using System;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        public HttpSelfHostConfiguration(string baseAddress)
        {
            BaseAddress = new Uri(baseAddress);
        }

        public Uri BaseAddress { get; private set; }
    }
}
