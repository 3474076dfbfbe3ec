using Xunit;

namespace Evrania.Tests
{
    [Collection("stand-in")]
    public class ConnectTests
    {
        readonly StandIn server;

        public ConnectTests(StandIn server) { this.server = server; }

        [Fact]
        public void Connect_ShowsTheUserAndSavesTheContext()
        {
            var home = new Home();
            // -ews gives the server's host directly, so Connect goes straight to that host.
            var result = home.Run("Connect", "-u", "alice@localhost", "-p", "Alice-Pass-1", "-ews", server.Host);
            Assert.Equal(0, result.Code);
            Assert.Contains("Authenticated User Context: alice@localhost", result.Output);
            Assert.Contains("Writing Connection Context...                     Done!", result.Output);
            Assert.Contains("Done!", home.Run("Disconnect").Output);
        }

        [Fact]
        public void Connect_WithDomainAndLoginName_ShowsTheResolvedAddress()
        {
            // A login name with a -d domain resolves to the account's address, as the context line
            // shows.
            var result = new Home().Run("Connect", "-u", "alice.admin", "-d", "EVRANIA", "-p", "Alice-Pass-1", "-ews", server.Host);
            Assert.Contains("Authenticated User Context: alice@localhost", result.Output);
        }

        [Fact]
        public void Connect_WithAWrongPassword_FailsWithTheRefusal()
        {
            var home = new Home();
            var result = home.Run("Connect", "-u", "alice@localhost", "-p", "Wrong-Pass-1", "-ews", server.Host);
            Assert.NotEqual(0, result.Code);
            Assert.Contains("Fail!", result.Output);
            Assert.Contains("(401) Unauthorized", result.Output);
            // Disconnect finding no context confirms the refused Connect saved nothing.
            Assert.Contains("Context not found!", home.Run("Disconnect").Output);
        }

        [Fact]
        public void Connect_WithoutEws_FindsTheEndpointByAutodiscover()
        {
            // Without -ews the endpoint is found by autodiscover, so a second StandIn is opened on
            // port 443 for this fact and disposed at its end.
            using var port443 = new StandIn(443);
            var result = new Home().Run("Connect", "-u", "bob@localhost", "-p", "Bob-Pass-1");
            Assert.Equal(0, result.Code);
            Assert.Contains("Authenticated User Context: bob@localhost", result.Output);
        }

        [Fact]
        public void Disconnect_RemovesTheContext_ThenFindsNone()
        {
            var home = new Home();
            // server.Connect signs the Home in first, so Disconnect has a context to remove.
            server.Connect(home, "alice@localhost", "Alice-Pass-1");
            var first = home.Run("Disconnect");
            Assert.Equal(0, first.Code);
            Assert.Contains("Removing Connection Context...                    Done!", first.Output);
            var second = home.Run("Disconnect");
            Assert.NotEqual(0, second.Code);
            Assert.Contains("Fail!", second.Output);
            Assert.Contains("Context not found!", second.Output);
        }
    }
}
