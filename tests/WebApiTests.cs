/*
 * Calls the HTTPS Web API through Client.Send and checks the utility and card operations the
 * WebSocket tests cover. Replies here have the shape IsSuccess, Message and Data with CardStr1 to
 * CardStr3. The tests also cover the CORS headers CrosHandler adds and starting a second
 * WebApiBootstrap inside the test process.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web.Http;
using LocalService.Service.WebApi;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// The HTTPS Web API that WebApiBootstrap hosts on port 19236.
    /// </summary>
    [Collection("service")]
    public class WebApiTests
    {
        [Fact]
        public void Util_Version_answers_with_the_CORS_header()
        {
            var response = Client.Send(HttpMethod.Get, "Util/Version");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The body is a bare JSON string, so the whole token is cast to string.
            Assert.Equal("1.0.0.2", (string)Client.Json(response));
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Theory]
        [InlineData("Util/GetMacAddress")]
        [InlineData("Util/GetMacInfo")]
        public void Util_mac_calls_answer_the_largest_adapter_address(string path)
        {
            Assert.Equal(Client.LargestMac(), (string)Client.Json(Client.Send(HttpMethod.Get, path)));
        }

        [Fact]
        public void A_preflight_is_answered_with_the_allowed_methods()
        {
            // An OPTIONS to a card route with no body is answered by CrosHandler without reaching
            // a controller. Allow-Methods is one comma-separated value, hence Contains on the
            // single value.
            var response = Client.Send(HttpMethod.Options, "Card/Read");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Contains("POST", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
        }

        [Fact]
        public void Card_Write_then_Read_gives_the_three_strings_back()
        {
            // Sector 7 is not used by any other test, since all tests share one card. The Web
            // API's keys are capitalized, unlike the WebSocket reply's cardStr1.
            var written = Client.Json(Client.Send(HttpMethod.Post, "Card/Write", Client.Card("6", 7, cardStr1: "web", cardStr2: "api", cardStr3: "card")));
            var read = Client.Json(Client.Send(HttpMethod.Post, "Card/Read", Client.Card("6", 7)));

            Assert.True((bool)written["IsSuccess"]);
            Assert.True((bool)read["IsSuccess"]);
            Assert.Equal("web", (string)read["Data"]["CardStr1"]);
            Assert.Equal("api", (string)read["Data"]["CardStr2"]);
            Assert.Equal("card", (string)read["Data"]["CardStr3"]);
        }

        [Fact]
        public void Card_Clear_empties_the_blocks()
        {
            // Sector 8 is written with non-empty strings first, so the empty strings read after
            // Clear can only come from Clear.
            Client.Send(HttpMethod.Post, "Card/Write", Client.Card("5", 8, cardStr1: "to be", cardStr2: "cleared", cardStr3: "soon"));
            var cleared = Client.Json(Client.Send(HttpMethod.Post, "Card/Clear", Client.Card("5", 8)));
            var read = Client.Json(Client.Send(HttpMethod.Post, "Card/Read", Client.Card("5", 8)));

            Assert.True((bool)cleared["IsSuccess"]);
            Assert.Equal("", (string)read["Data"]["CardStr1"]);
            Assert.Equal("", (string)read["Data"]["CardStr2"]);
        }

        [Fact]
        public void Card_Sendout_works_on_the_magnetic_reader()
        {
            // Type 7 needs no CardPassword, so password is null, as in the WebSocket Sendout test.
            var reply = Client.Json(Client.Send(HttpMethod.Post, "Card/Sendout", Client.Card("7", 1, password: null)));

            Assert.True((bool)reply["IsSuccess"]);
        }

        [Fact]
        public void Start_opens_the_server_after_ConfigRoutes_added_the_caller_s_routes()
        {
            // Port 19237 keeps this host clear of the service's 19236. The test only checks that a
            // TCP connection succeeds after Start, and Stop in finally frees the port even when
            // that connection fails.
            var webApi = new WebApiBootstrap("19237");
            webApi.ConfigRoutes(routes => routes.MapHttpRoute("Extra", "Extra/{action}"));
            webApi.Start();
            try
            {
                using (new TcpClient("127.0.0.1", 19237))
                {
                }
            }
            finally
            {
                webApi.Stop();
            }
        }

        [Fact]
        public void Card_Read_refuses_a_bad_request_with_CheckRequest_message()
        {
            // Port 9 is outside 0 to 4, so Message carries the same CheckRequest text that the
            // WebSocket reply gives in errmsg.
            var reply = Client.Json(Client.Send(HttpMethod.Post, "Card/Read", Client.Card("6", 1, port: "9")));

            Assert.False((bool)reply["IsSuccess"]);
            Assert.Equal("错误的端口设置（0~4）", (string)reply["Message"]);
        }
    }
}
