using AlvoLio.Entity;
using AlvoLio.Network;
using AlvoLio.Properties;
using AlvoLio.Stubs;
using Xunit;

namespace AlvoLio.Tests
{
    public class PremiumTests
    {
        /// <summary>
        /// Parses the licence server's answer as PremiumWindow does: reached (a status was read)
        /// and refused (not 0, so nothing is stored).
        /// </summary>
        private static void AssertRefused(string response)
        {
            var code = ResponseEntity<ActivationCodeEntity>.Parse(response);
            Assert.NotEqual(int.MinValue, code.Status);
            Assert.NotEqual(0, code.Status);
            Assert.Null(code.Entity);
        }

        [Fact]
        public void ActivationIsRefusedAndStoresNothing()
        {
            using (var server = LicenceServer.Start())
            {
                Settings.Default.LicenceServerUrl = server.Url;
                AssertRefused(Validator.Activate("PREMIUM-CODE-0001"));
                Assert.Equal(string.Empty, Settings.Default.ActivationCredentials);
            }
        }

        [Fact]
        public void DeactivationIsRefused()
        {
            using (var server = LicenceServer.Start())
            {
                Settings.Default.LicenceServerUrl = server.Url;
                AssertRefused(Validator.Deactivate("PREMIUM-CODE-0001"));
            }
        }
    }
}
