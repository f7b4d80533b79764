using AlvoLio.Common;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    /// <summary>
    /// Shows either the trash button or the delete button depending on whether the preview is of
    /// the trash.
    /// </summary>
    public class PreviewTypeToActionButtonVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter. Possible value is trash or delete.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PreviewType previewType)
            {
                if (parameter is string name)
                {
                    // The parameter is compared with the localized labels, so the XAML parameter
                    // must match the current language text, ignoring case.
                    if (Localization.Languages.Trash.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return PreviewType.TRASH == previewType ? Visibility.Collapsed : Visibility.Visible;
                    }

                    if (Localization.Languages.Delete.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Delete appears only in the trash preview, while Trash appears everywhere
                        // else.
                        return PreviewType.TRASH == previewType  ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; writing back is ignored.
            return DependencyProperty.UnsetValue;
        }
    }
}
