using AlvoLio.Debug;
using AlvoLio.Helper;
using AlvoLio.Properties;
using AlvoLio.Tray;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace AlvoLio.Windows
{
	/// <summary>
	/// Interaction logic for LockWindow.xaml
	/// </summary>
	public partial class LockWindow : Window
    {
        public LockWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        /// <summary>
        /// Runs on every change of the password text, so the window unlocks as soon as the typed
        /// text matches, with no submit step.
        /// </summary>
        private void PasswordBox_ContentChanged(object sender, RoutedEventArgs args)
        {
            if (sender is PasswordBox passwordBox)
            {
                string password = passwordBox.Password;

                // Blank input is never hashed or compared.
                if (!string.IsNullOrWhiteSpace(password))
                {
                    string hashPassword = string.Empty;

                    try
                    {
                        // A 16-byte value is an unsalted MD5 hash, as earlier versions stored it;
                        // any other is a salt and key from SetPasswordLockWindow.Hash.
                        byte[] stored = Convert.FromBase64String(Settings.Default.Password);
                        hashPassword = stored.Length == 16
                            ? Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password)))
                            : SetPasswordLockWindow.Hash(password, stored.Take(16).ToArray());

                    }
                    catch (Exception e)
                    {
                        Logs.Print(e);
                    }

                    // Exact ordinal match against the stored Base64 text, for the old MD5 form and
                    // the salted form alike.
                    if (string.Equals(Settings.Default.Password, hashPassword, StringComparison.Ordinal))
                    {

                        // The main window opens first, since closing the last window shuts the
                        // application down; with MainWindow cleared, the new window takes it.
                        Application.Current.MainWindow = null;
                        // The main window opens before this window closes.
                        TrayHelper.GetInstance().OpenMainWindow();

                        Close();

                    }

                }

            }

        }

        private void ButtonQuit_Click(object sender, RoutedEventArgs args)
        {
            // Quitting from here exits the application without unlocking.
            TrayHelper.GetInstance().Quit();
        }

    }
}
