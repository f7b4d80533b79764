using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    /// <summary>
    /// Enlarges the base font size for heading levels given as "1", "2" or "3".
    /// </summary>
    public class DocumentHeaderConverter : IValueConverter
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
            if(value is double fontSize)
            {
                if(parameter is string level)
                {
                    switch(level)
                    {
                        // Example: base 14 gives 22, 18 and 16 for levels 1, 2 and 3; any other
                        // level keeps 14.
                        case "1": return fontSize + 8d;
                        case "2": return fontSize + 4d;
                        case "3": return fontSize + 2d;
                        default: return value;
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
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // One-way only; writing back is ignored.
            return DependencyProperty.UnsetValue;
        }
    }
}
