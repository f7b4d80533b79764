/*
 * Decides whether premium features are unlocked and shows the premium window. Two credentials live
 * encrypted in user settings: an activation code, and the Store purchase JSON saved by
 * MicrosoftStoreHelper.RequestPurchase. IsActivated and IsPurchased decrypt and parse their
 * setting and wipe it when it cannot be read. The Save and Clear methods write the setting and
 * persist it at once.
 */
using System;
using System.Windows;
using AlvoLio.Entity;
using AlvoLio.Helper;

namespace AlvoLio.Purchase
{
    /// <summary>
    /// Premium Features.
    /// </summary>
    public class Premium
    {
        /// <summary>
        /// A paid window as a modal dialog, default theme.
        /// </summary>
        /// <param name="dependencyObject"></param>
        public static void Show(DependencyObject dependencyObject)
        {
            // ShowDialog blocks until the premium window closes; the window is centred on the
            // window that contains dependencyObject.
            new Windows.PremiumWindow()
            {
                Owner = Window.GetWindow(dependencyObject),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
        }

        /// <summary>
        /// A paid window as a modal dialog.
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="theme"></param>
        public static void Show(DependencyObject dependencyObject, string theme)
        {
            var window = new Windows.PremiumWindow()
            {
                Owner = Window.GetWindow(dependencyObject),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Builds a relative path, so a theme of Dark.xaml gives Resources/Themes/Dark.xaml. It
            // is merged into this window's own resources before showing, so only this window takes
            // the theme.
            if (Uri.TryCreate("Resources/Themes/" + theme, UriKind.Relative, out var uri))
            {
                window.Resources.MergedDictionaries.Add(new ResourceDictionary()
                {
                    Source = uri,
                });
            }

            window.ShowDialog();
        }

        /// <summary>
        /// 是否激活
        /// </summary>
        /// <returns></returns>
        public static bool IsActivated()
        {
            var credentials = Properties.Settings.Default.ActivationCredentials;
            if (!string.IsNullOrWhiteSpace(credentials))
            {
                try
                {
                    var value = TextHelper.Decrypt(credentials);
                    var activationCode = Newtonsoft.Json.Linq.JObject.Parse(value).ToObject<ActivationCodeEntity>();

                    // Activated means the decrypted JSON parses to an entity whose Code is
                    // non-empty; a null Code throws and falls into the catch.
                    return activationCode.Code.Length > 0;
                }
                catch
                {
                    // Any decrypt or parse failure erases the stored code, so later checks return
                    // false without retrying.
                    ClearActivationCredentials();
                }
            }
            return false;
        }

        /// <summary>
        /// Is it a paid user？
        /// </summary>
        /// <returns></returns>
        public static bool IsPurchased()
        {
            var credentials = Properties.Settings.Default.MicrosoftStoreCredentials;
            if (!string.IsNullOrWhiteSpace(credentials))
            {
                try
                {
                    var value = TextHelper.Decrypt(credentials);

                    var jObject = Newtonsoft.Json.Linq.JObject.Parse(value);
                    // GetValue gives null for a missing key, so a record without ProductId or
                    // ProductKind throws here and is cleared below.
                    var productId = jObject.GetValue("ProductId").ToObject<string>();
                    var productKind = jObject.GetValue("ProductKind").ToObject<string>();

                    // Both fields must match, ignoring case: the kind must be Durable and the ID
                    // must be one of two fixed product IDs. A readable record for another product
                    // returns false but is kept.
                    if (string.Equals("Durable", productKind, StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.Equals("YOUR_STORE_PRODUCT_ID_1", productId, StringComparison.OrdinalIgnoreCase) || string.Equals("YOUR_STORE_PRODUCT_ID_2", productId, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    ClearMicrosoftStoreCredentials();
                }
            }
            return false;
        }

        /// <summary>
        /// Save Microsoft Store Product.
        /// </summary>
        public static void SaveMicrosoftStoreCredentials(string result)
        {
            // Save writes the user settings right away, so the credential survives a restart.
            Properties.Settings.Default.MicrosoftStoreCredentials = TextHelper.Encrypt(result);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Clear Microsoft Store Product.
        /// </summary>
        public static void ClearMicrosoftStoreCredentials()
        {
            Properties.Settings.Default.MicrosoftStoreCredentials = string.Empty;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Save Activation Code.
        /// </summary>
        public static void SaveActivationCredentials(string result)
        {
            Properties.Settings.Default.ActivationCredentials = TextHelper.Encrypt(result);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Clear Activation Code.
        /// </summary>
        public static void ClearActivationCredentials()
        {
            Properties.Settings.Default.ActivationCredentials = string.Empty;
            Properties.Settings.Default.Save();
        }
    }
}
