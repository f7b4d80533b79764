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
            var Url      = TextBoxUrl.Text;
            var Account  = TextBoxAccount.Text;
            var Password = TextBoxPassword.Text;

            // A blank or whitespace-only field makes the click do nothing. Otherwise the button is
            // disabled first, so a repeated click or Enter cannot add the server twice. Values are
            // stored untrimmed.
            if ((Url != null && Url.Trim() != "") && (Account != null && Account.Trim() != "") && (Password != null && Password.Trim() != ""))
            {
                (sender as FrameworkElement).IsEnabled = false;

                // A slash is appended only when missing: "host/dav" becomes "host/dav/".
                if (!Url.EndsWith("/"))
                {
                    Url += "/";
                }

                DriveEntity DriveEntity = new DriveEntity()
                {
                    Id          = SerializableEntity.GenerateId(),
                    Url         = Url,
                    Account     = Account,
                    Password    = Password,
                    Name        = string.Empty,
                    Enabled     = false,
                    Deletable   = true
                };

                DriveManager.GetInstance().Add(DriveEntity);

                Close();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }

    }
}
