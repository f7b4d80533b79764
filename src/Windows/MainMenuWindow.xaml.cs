/*
 * Main window layout whose XAML names the parts; Join wires the shared behaviour once they exist.
 */
namespace AlvoLio.Windows
{
    public partial class MainMenuWindow : MainWindow
    {
        public MainMenuWindow()
        {
            InitializeComponent();
            Join();
        }
    }
}
