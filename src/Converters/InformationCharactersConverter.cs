using AlvoLio.Helper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace AlvoLio.Converters
{
    /// <summary>
    /// Shows the non-whitespace character count as a string.
    /// </summary>
    public class InformationCharactersConverter : IValueConverter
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
            if (value is FlowDocument document)
            {
                // Extracts the document's full text on every binding update.
                return InformationHelper.CountCharacter(document).ToString();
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
