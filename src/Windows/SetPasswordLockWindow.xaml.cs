/*
 * Sets the lock password that LockWindow checks. When both boxes hold the same non-blank text, a
 * fresh random salt is drawn and the PBKDF2 value from Hash is stored in the Password setting
 * along with the prompt text. The hint text blocks show their hint only while their box is blank.
 * LockWindow recomputes Hash with the salt it reads back from the stored value.
 */
using AlvoLio.Debug;
using AlvoLio.Localization;
using AlvoLio.Properties;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;

namespace AlvoLio.Windows
{
    /// <summary>
    /// Interaction logic for SetPasswordLockWindow.xaml
    /// </summary>
    public partial class SetPasswordLockWindow : Window
    {
        public SetPasswordLockWindow()
        {
            InitializeComponent();
            Helper.WindowHelper.ApplyStyle(this);
        }

        private void PasswordBoxPassword_PasswordChanged(object sender, RoutedEventArgs args)
        {
            // The hint is visible only while the box is empty or whitespace.
            TextBlockPassword.Text = string.IsNullOrWhiteSpace(PasswordBoxPassword.Password) ? Languages.EnterPassword : string.Empty;
        }

        private void PasswordBoxVerifyPassword_PasswordChanged(object sender, RoutedEventArgs args)
        {
            TextBlockVerifyPassword.Text = string.IsNullOrWhiteSpace(PasswordBoxVerifyPassword.Password) ? Languages.VerifyPassword : string.Empty;
        }

        private void ButtonSet_Click(object sender, RoutedEventArgs args)
        {

            string password = PasswordBoxPassword.Password;
            string verifyPassword = PasswordBoxVerifyPassword.Password;
            string passwordPrompt = TextBoxPasswordPrompt.Text;

            // Whitespace-only or mismatched entries are rejected without any message, and the
            // window stays open.
            if (!string.IsNullOrWhiteSpace(password) && !string.IsNullOrWhiteSpace(verifyPassword) && Equals(password, verifyPassword))
            {

                string hashPassword = string.Empty;

                try
                {
                    // A new 16-byte salt is drawn on every set, so storing the same password twice
                    // gives different values.
                    byte[] salt = new byte[16];
                    using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                        random.GetBytes(salt);
                    hashPassword = Hash(password, salt);

                }
                catch (Exception e)
                {
                    // The window stays open and the stored password is left as it was.
                    Logs.Print(e);
                    return;
                }

                Settings.Default.Password = hashPassword ?? password;

                Settings.Default.PasswordPrompt = passwordPrompt;

                Close();

            }

        }

        /// <summary>
        /// A salted PBKDF2 hash of the password, kept as the 16-byte salt followed by the derived
        /// key, in Base64; LockWindow reads the salt back from the stored value.
        /// </summary>
        internal static string Hash(string password, byte[] salt)
        {
            using Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, salt, 10000, HashAlgorithmName.SHA256);
            // The 16-byte salt plus the 32-byte key make 48 bytes, which is 64 Base64 characters.
            // The salt is prepended so that LockWindow can take the first 16 bytes back; the
            // length also separates these values from 16-byte values, which LockWindow hashes with
            // MD5.
            return Convert.ToBase64String(salt.Concat(deriveBytes.GetBytes(32)).ToArray());
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            // Cancelling empties the Password setting, whereas a hashing failure in
            // ButtonSet_Click leaves it unchanged.
            Settings.Default.Password = string.Empty;
            Close();
        }

    }

}
