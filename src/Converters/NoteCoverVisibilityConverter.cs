/*
 * Shows the cover area whenever a note's Attachments text is not blank and collapses it otherwise,
 * without checking that any attachment file exists; non-note values give UnsetValue.
 */
using AlvoLio.Entity;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class NoteCoverVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is NoteEntity note)
            {
                return string.IsNullOrWhiteSpace(note.Attachments) ? Visibility.Collapsed : Visibility.Visible;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
