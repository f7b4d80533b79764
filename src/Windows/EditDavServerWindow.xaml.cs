/*
 * Edits the url, account and password of the drive view model given through DriveModel, which also
 * becomes the window's DataContext. Saving needs all three fields to be non-blank. It adds a
 * trailing slash to the url when missing, then passes the values to UpdateDrive and closes. Cancel
 * closes without changes.
 */
using System;
using System.Windows;
using AlvoLio.Helper;
using AlvoLio.Model;

namespace AlvoLio.Windows
{
    public partial class EditDavServerWindow : Window
    {
        public EditDavServerWindow()
        {
            InitializeComponent();

            WindowHelper.ApplyStyle(this);
        }

        private DriveViewModel driveModel;

        public DriveViewModel DriveModel
        {
            get
            {
                return driveModel;
            }
            set
            {
                driveModel = value;
                // The text boxes start with the drive's url, account and password.
                DataContext = value;
            }
        }

        private void TextBoxUrl_Loaded(object sender, RoutedEventArgs args)
        {
            // Deferred through the dispatcher so the caret is moved to the end of the url text
            // rather than left at the start.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => {
                TextBoxUrl.Select(TextBoxUrl.Text.Length, 0);
            }));
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs args)
        {
            string url = TextBoxUrl.Text;
            string account = TextBoxAccount.Text;
            string password = TextBoxPassword.Text;
            // If any field is blank, nothing is saved and the window stays open.
            if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(account) && !string.IsNullOrWhiteSpace(password))
            {
                (sender as FrameworkElement).IsEnabled = false;

                // A url ending in /dav becomes /dav/, while one that already ends in a slash
                // passes unchanged.
                if (!url.EndsWith("/"))
                {
                    url = url + "/";
                }
                driveModel.UpdateDrive(url, account, password);
                Close();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }
    }
}
