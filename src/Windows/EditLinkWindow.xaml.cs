/*
 * Dialog for editing a link's title and URL. On confirm, both fields must be non-blank and the URL
 * must match the scheme-and-host pattern; then EditLink receives the two texts and the window
 * closes. If validation fails, the window simply stays open. Cancel closes the window without
 * raising the event.
 */
using AlvoLio.Delegates;
using AlvoLio.Helper;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Action = System.Action;

namespace AlvoLio.Windows
{
    public partial class EditLinkWindow : Window
    {
        private const string ValidUrlPattern = "^(http|https|ftp)://[\\w-]+(\\.[\\w-]+)+([\\w.,@?^=%&:/~+#-]*[\\w@?^=%&/~+#-])?$";

        public event LinkEventHandler EditLink;
        private string title;
        public string LinkTitle { get { return title; } set { title = value; } }
        private string url;
        public string Url { get { return url; } set { url = value; } }

        public EditLinkWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        private void TextBoxTitle_Loaded(object sender, RoutedEventArgs args)
        {
            // Queues the caret move to run after the current load work, placing the caret after
            // the last character.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                TextBoxTitle.Select(TextBoxTitle.Text.Length, 0);
            }));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs args)
        {
            var title = TextBoxTitle.Text; var url = TextBoxUrl.Text;
            // The sending button is disabled before the handler runs, so a second click cannot
            // raise the event again.
            if (!string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(url) &&
                Regex.IsMatch(url, ValidUrlPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline))
            {
                (sender as FrameworkElement).IsEnabled = false;
                // Handler exceptions are only logged, so the window still closes.
                try
                {
                    EditLink?.Invoke(title, url);
                }
                catch (Exception ex) { Debug.Logs.Print(ex); }
                Close();
            }
        }
    }
}
