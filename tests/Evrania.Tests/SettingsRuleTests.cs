using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Evrania.Graymail.MailboxPrep;
using Evrania.Settings;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace Evrania.Tests
{
    /// <summary>IsoCache in this process's isolated storage; each test uses its own profile.</summary>
    public class SettingsRuleTests
    {
        static IsoCache Fresh() => new IsoCache("test " + Guid.NewGuid());

        [Fact]
        public void Values_Fallbacks_ContainsAndClear()
        {
            var cache = Fresh();
            Assert.Equal("none", cache.ReadValue("user", "none"));
            Assert.False(cache.Contains("user"));
            cache.WriteValue("user", "  alice@localhost ");
            cache["user"] = "bob@localhost";
            Assert.Equal("bob@localhost", cache.ReadValue("user"));
            Assert.True(cache.Contains("user"));
            cache.Clear("user");
            Assert.False(cache.Contains("user"));
            Assert.Null(cache["user"]);
            Assert.Throws<ArgumentNullException>(() => cache.ReadValue(" "));
        }

        [Fact]
        public void ValueLists_BinaryData_AndValuePairs()
        {
            var cache = Fresh();
            Assert.Null(cache.ReadValues("processed"));
            cache.WriteValues("processed", new[] { "a@x", "b@y" });
            Assert.Equal(new[] { "a@x", "b@y" }, cache.ReadValues("processed"));
            cache.WriteValues("processed", null);
            Assert.False(cache.Contains("processed"));

            Assert.Null(cache.ReadData("blob"));
            cache.WriteData("blob", new byte[] { 1, 2, 3, 4 });
            cache.WriteData("blob", new byte[] { 9 });
            Assert.Equal(new byte[] { 9 }, cache.ReadData("blob"));

            var fallback = new Dictionary<string, string>();
            Assert.Same(fallback, cache.ReadValuePairs("pairs", fallback));
            cache.WriteValuePairs("pairs", new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" });
            Assert.Equal(new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" }, cache.ReadValuePairs("pairs"));
        }

        [Fact]
        public void Profiles_AreKeptApart()
        {
            var one = Fresh();
            var two = Fresh();
            one.WriteValue("key/with:odd chars", "one");
            two.WriteValue("key/with:odd chars", "two");
            Assert.Equal("one", one.ReadValue("key/with:odd chars"));
            Assert.Equal("two", two.ReadValue("key/with:odd chars"));
            Assert.Equal("one", one.ReadValue("key_with_odd_chars"));
        }
    }

    public class ValidatorRuleTests
    {
        [Fact]
        public void RedirectionUrl_OnlyHttpsIsAccepted()
        {
            Assert.True(ServiceValidator.RedirectionUrlValidationCallback("https://mail.example.com/autodiscover/autodiscover.xml"));
            Assert.False(ServiceValidator.RedirectionUrlValidationCallback("http://mail.example.com/autodiscover/autodiscover.xml"));
        }

        [Fact]
        public void Certificate_SelfSignedOnlyForTheHostItNames()
        {
            using var key = RSA.Create(2048);
            using var cert = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            using var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(cert);
            ServiceValidator.Initialize();
            var callback = ServicePointManager.ServerCertificateValidationCallback;
            Assert.True(callback(null, cert, chain, SslPolicyErrors.RemoteCertificateChainErrors));
            Assert.False(callback(null, cert, chain, SslPolicyErrors.RemoteCertificateChainErrors | SslPolicyErrors.RemoteCertificateNameMismatch));
        }

        [Fact]
        public void Authenticate_KeepsTheContextsMailbox()
        {
            var authenticator = new ServiceAuthenticator(new ExchangeService(ExchangeVersion.Exchange2010_SP1));
            authenticator.Authenticate(new ConnectContext { User = "alice@localhost", Pass = "Alice-Pass-1", Mailbox = "shared@localhost" });
            Assert.Equal("shared@localhost", authenticator.Mailbox);
        }
    }
}
