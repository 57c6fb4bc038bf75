using Xunit;

namespace LocalService.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        [Fact]
        public void Version_answers_over_the_WebSocket()
        {
            var reply = Client.Ask("Version");

            Assert.Equal(0, (int)reply["code"]);
            Assert.Equal("Version", (string)reply["type"]);
            // WebApiTests expects the same version string, so a version change touches both.
            Assert.Equal("1.0.0.2", (string)reply["Data"]);
        }

        [Fact]
        public void GetMacAddress_answers_the_largest_adapter_address()
        {
            var reply = Client.Ask("GetMacAddress");

            Assert.Equal(0, (int)reply["code"]);
            // The expected value is computed by the same rule the service is expected to follow.
            Assert.Equal(Client.LargestMac(), (string)reply["Data"]);
        }
    }
}
