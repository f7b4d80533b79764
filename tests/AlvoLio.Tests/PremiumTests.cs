/*
 * Checks that every premium path here ends with premium off: code activation and deactivation, a
 * Store purchase, and stored credentials. Activation and deactivation point
 * Settings.Default.LicenceServerUrl at a LicenceServer started for the test, then parse its answer
 * through AssertRefused. The purchase test registers a product in StoreContext.Products before
 * asking MicrosoftStoreHelper for it. The credentials test writes values that cannot be decrypted
 * and checks that Premium clears them. Settings.Default is shared by all these tests.
 */
using AlvoLio.Entity;
using AlvoLio.Network;
using AlvoLio.Properties;
using AlvoLio.Purchase;
using AlvoLio.Stubs;
using System;
using Windows.Services.Store;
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
            // Both checks are needed, because a status of int.MinValue would pass this one on its
            // own.
            Assert.NotEqual(0, code.Status);
            Assert.Null(code.Entity);
        }

        [Fact]
        public void ActivationIsRefusedAndStoresNothing()
        {
            using (var server = LicenceServer.Start())
            {
                // Set before Activate is called, so the request goes to this test's server.
                Settings.Default.LicenceServerUrl = server.Url;
                AssertRefused(Validator.Activate("PREMIUM-CODE-0001"));
                // Empty credentials show that the refusal wrote nothing, which is why IsActivated
                // stays false.
                Assert.Equal(string.Empty, Settings.Default.ActivationCredentials);
                Assert.False(Premium.IsActivated());
            }
        }

        [Fact]
        public void PurchaseThroughTheStoreIsNotPurchased()
        {
            var product = new StoreProduct("9PREMIUM0001", "Durable", "Premium", "Premium features", "$9.99");
            // Added to the shared product list so that LoadStoreProducts can return it below.
            StoreContext.Products.Add(product);
            var helper = MicrosoftStoreHelper.GetInstance();
            Assert.Contains(product, helper.LoadStoreProducts());
            Assert.Equal(StorePurchaseStatus.NotPurchased, helper.RequestPurchase(IntPtr.Zero, product));
            // Even with the product listed, a NotPurchased answer must leave premium unpurchased.
            Assert.False(Premium.IsPurchased());
        }

        [Fact]
        public void CredentialsThatFailToDecryptAreCleared()
        {
            // Plain strings cannot be decrypted, and reading them is what clears them, so the
            // emptiness checks must come after the IsActivated and IsPurchased calls.
            Settings.Default.ActivationCredentials = "not encrypted";
            Settings.Default.MicrosoftStoreCredentials = "not encrypted";
            Assert.False(Premium.IsActivated());
            Assert.False(Premium.IsPurchased());
            Assert.Equal(string.Empty, Settings.Default.ActivationCredentials);
            Assert.Equal(string.Empty, Settings.Default.MicrosoftStoreCredentials);
        }

        [Fact]
        public void DeactivationIsRefused()
        {
            using (var server = LicenceServer.Start())
            {
                Settings.Default.LicenceServerUrl = server.Url;
                // Deactivation is refused the same way activation is.
                AssertRefused(Validator.Deactivate("PREMIUM-CODE-0001"));
            }
        }
    }
}
