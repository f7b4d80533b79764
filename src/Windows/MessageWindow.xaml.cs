/*
 * A dialog that shows a message: setting Message also fills the text block, and Got It returns
 * true to the ShowDialog caller.
 */
using System.Windows;
using System.Windows.Controls;

using AlvoLio.Helper;
using AlvoLio.Localization;

namespace AlvoLio.Windows
{
    public partial class MessageWindow : Window
    {
        private string message;

        public MessageWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        public string Message
        {
            get { return message; }
            set { message = value; TextBlockMessage.Text = value; }
        }

        private void ButtonGotIt_Click(object sender, RoutedEventArgs args)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            DialogResult = true;
            Close();
        }
    }
}
