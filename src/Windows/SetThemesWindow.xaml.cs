/*
 * Applies a colour theme named by the clicked button's Tag when premium is activated or purchased.
 * Otherwise it hands the button and theme name to the premium prompt, and Reset restores the
 * default theme.
 */
using System.Windows;
using System.Windows.Controls;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Purchase;

namespace AlvoLio.Windows
{
    public partial class SetThemesWindow : Window
    {

        public SetThemesWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        private void ButtonTheme_Click(object sender, RoutedEventArgs args)
        {
            Button button = sender as Button;

            if (button != null)
            {
                string name = button.Tag as string;

                // Buttons without a Tag string, or with a blank one, are ignored.
                if (!string.IsNullOrWhiteSpace(name))
                {
                    if (Premium.IsActivated() || Premium.IsPurchased())
                    {
                        ThemeManager.ApplyTheme(name);
                    }
                    else
                    {
                        Premium.Show(button, name);
                    }
                }
            }
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs args)
        {
            // Resetting to the default theme needs no premium check.
            ThemeManager.ApplyDefaultTheme();
        }

    }
}
