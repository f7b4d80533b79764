/*
 * Changes the application's font family and size as soon as a choice is made and stores each
 * choice in Settings. Reset goes back to the system caption font at size 13.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using AlvoLio.Debug;
using AlvoLio.Helper;
using AlvoLio.Localization;
using AlvoLio.Properties;

namespace AlvoLio.Windows
{
    public partial class SetFontsWindow : Window
    {
        public SetFontsWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        private void ComboBoxFontFamily_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            if(ComboBoxFontFamily.SelectedItem is System.Windows.Media.FontFamily fontFamily)
            {
                WindowHelper.ApplyFontFamily(fontFamily);
                // Only the family name is stored, not the FontFamily object.
                Settings.Default.FontFamily = fontFamily.Source;
            }
        }

        private void ComboBoxFontSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            if(ComboBoxFontSize.SelectedItem is ComboBoxItem comboBoxItem)
            {
                // Items whose content is not a string are ignored.
                if(comboBoxItem.Content is string size)
                {
                    // No format provider is given, so the current culture is used; for example,
                    // "14" gives 14.0, while a non-numeric string throws FormatException.
                    var fontSize = double.Parse(size, NumberStyles.Float);

                    WindowHelper.ApplyFontSize(fontSize);
                    Settings.Default.FontSize = fontSize;
                }
            }
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs args)
        {
            // Resets both the stored setting and the live font, so the change shows at once
            // without a restart.
            Settings.Default.FontFamily = SystemFonts.CaptionFontFamily.Source;
            WindowHelper.ApplyFontFamily(SystemFonts.CaptionFontFamily);

            Settings.Default.FontSize = 13d;
            WindowHelper.ApplyFontSize(13d);
        }
    }
}
