/*
 * Modal yes/no dialog. The caller sets Message, calls ShowDialog and reads the result: true after
 * Okay and false after Cancel.
 */
using AlvoLio.Helper;
using System.Windows;

namespace AlvoLio.Windows
{

    /// <summary>
    /// Interaction logic for ConfirmWindow.xaml
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        private string message;

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                // This works in an object initializer because the constructor has already built
                // the text block.
                TextBlockMessage.Text = value;
            }
        }

        public ConfirmWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        private void ButtonOkay_Click(object sender, RoutedEventArgs args)
        {
            // Setting DialogResult on a window opened with ShowDialog ends the modal loop, and
            // ShowDialog returns this value.
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            DialogResult = false;
            Close();
        }

    }

}
