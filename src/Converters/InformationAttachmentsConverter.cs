using AlvoLio.Helper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace AlvoLio.Converters
{
    /// <summary>
    /// Shows the attachment count as a string for the information panel.
    /// </summary>
    public class InformationAttachmentsConverter : IValueConverter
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
            if(value is FlowDocument document)
            {
                // Walks the whole document on each binding update, so the cost grows with document
                // size.
                return InformationHelper.CountAttachment(document).ToString();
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
