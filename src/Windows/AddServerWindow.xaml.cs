/*
 * Collects a server URL, account and password from the dialog. On Add it registers them with the
 * drive manager as a new drive entry and closes the dialog, while Cancel just closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Manager;

namespace AlvoLio.Windows
{
    public partial class AddServerWindow : Window
    {
        public AddServerWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs args)
        {
            var url      = TextBoxUrl.Text;
            var account  = TextBoxAccount.Text;
            var password = TextBoxPassword.Text;

            // All three fields must hold non-whitespace text; otherwise the click does nothing and
            // the dialog stays open.
            if ((url != null && url.Trim() != "") && (account != null && account.Trim() != "") && (password != null && password.Trim() != ""))
            {
                (sender as FrameworkElement).IsEnabled = false;

                if (!url.EndsWith("/"))
                {
                    url += "/";
                }

                // The new drive starts disabled, unnamed and deletable, with a freshly generated
                // id.
                DriveEntity driveEntity = new DriveEntity()
                {
                    Id          = SerializableEntity.GenerateId(),
                    Url         = url,
                    Account     = account,
                    Password    = password,
                    Name        = string.Empty,
                    Enabled     = false,
                    Deletable   = true
                };

                DriveManager.GetInstance().Add(driveEntity);

                Close();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }

    }
}
