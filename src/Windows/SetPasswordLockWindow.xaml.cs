using AlvoLio.Debug;
using AlvoLio.Localization;
using AlvoLio.Properties;
using System;
using System.Security.Cryptography;
using System.Text;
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

            if (!string.IsNullOrWhiteSpace(password) && !string.IsNullOrWhiteSpace(verifyPassword) && Equals(password, verifyPassword))
            {

                string hashPassword = string.Empty;

                try
                {
                    hashPassword = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(password)));

                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }

                Settings.Default.Password = hashPassword ?? password;

                Settings.Default.PasswordPrompt = passwordPrompt;

                Close();

            }

        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            Settings.Default.Password = string.Empty;
            Close();
        }

    }

}
