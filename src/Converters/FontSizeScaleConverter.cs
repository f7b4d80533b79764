using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    /// <summary>
    /// Multiplies a double font size by the factor given as the string parameter.
    /// </summary>
    class FontSizeScaleConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is double fontSize)
            {
                if(parameter is string scale)
                {
                    // The parameter is parsed with the binding culture, so "1.5" may fail where
                    // the decimal separator is a comma, and the size then stays unscaled.
                    if(double.TryParse(scale, NumberStyles.Float, cultureInfo, out double factor))
                    {
                        // A zero or negative factor leaves the size unchanged. Example: 12 with
                        // "1.5" gives 18.
                        return factor > 0 ? (fontSize * factor) : fontSize;
                    }
                    else
                    {
                        return fontSize;
                    }
                }
            }

            // A missing parameter or a non-double value gives UnsetValue.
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
            return DependencyProperty.UnsetValue;
        }
    }
}
