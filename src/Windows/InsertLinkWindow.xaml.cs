/*
 * Dialog that collects a link title and URL and passes them to subscribers of InsertLink. The
 * event is raised only when both fields are non-blank and the URL matches the scheme-and-host
 * pattern. In every other case nothing happens and the window stays open. Once the event has been
 * raised, the window closes even if a handler throws. Handler exceptions are logged rather than
 * propagated.
 */
using AlvoLio.Delegates;
using AlvoLio.Debug;
using AlvoLio.Helper;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AlvoLio.Windows
{

    /// <summary>
    /// Interaction logic for InsertLinkWindow.xaml
    /// </summary>
    public partial class InsertLinkWindow : Window
    {
        private string title;

        public string LinkTitle
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        public event LinkEventHandler InsertLink;

        public InsertLinkWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        private void TextBoxTitle_Loaded(object sender, RoutedEventArgs args)
        {
            // Deferred through the dispatcher so that it runs after loading finishes. It places
            // the caret at the end of any preset text, with nothing selected.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                TextBoxTitle.Select(TextBoxTitle.Text.Length, 0);
            }));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }

        private void ButtonInsert_Click(object sender, RoutedEventArgs args)
        {

            string title = TextBoxTitle.Text;
            string url = TextBoxUrl.Text;

            if (!string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(url))
            {

                bool match = Regex.IsMatch(url, @"^(http|https|ftp)://[\w-]+(\.[\w-]+)+([\w.,@?^=%&:/~+#-]*[\w@?^=%&/~+#-])?$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

                // The clicked button is disabled before the event is raised, so a second click
                // cannot insert the link twice.
                if (match)
                {
                    (sender as FrameworkElement).IsEnabled = false;

                    try
                    {
                        InsertLink?.Invoke(title, url);

                    }
                    catch (Exception e)
                    {
                        Logs.Print(e);
                    }

                    // This is reached after a throwing handler too, because the catch only logs.
                    Close();
                }

            }
        }

    }
}
