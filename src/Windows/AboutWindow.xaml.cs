using System.Windows;
using AlvoLio.Helper;

namespace AlvoLio.Windows
{
    /// <summary>
    /// The program's name and version. Its button is the cancel button, which closes the dialog.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }
    }
}
