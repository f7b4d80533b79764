using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    /// <summary>
    /// Maps a bool either to Visibility or, for an object target, to a label. Any other input
    /// yields UnsetValue.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is bool flag)
            {
                if (typeof(Visibility) == targetType)
                {
                    return flag ? Visibility.Visible : Visibility.Collapsed;
                }

                // For an object target, true gives the localized Expand text and false gives an
                // empty string.
                if (typeof(object) == targetType)
                {
                    if (!flag)
                    {
                        return string.Empty;
                    }

                    return Localization.Languages.Expand;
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
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // One-way only; writing back is ignored.
            return DependencyProperty.UnsetValue;
        }
    }
}
