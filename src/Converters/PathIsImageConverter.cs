using MimeMapping;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    /// <summary>
    /// Tells whether an existing file is an image, judging by its extension's MIME type.
    /// </summary>
    public class PathIsImageConverter : IValueConverter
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
            if(value is string path)
            {
                if (File.Exists(path))
                {
                    // The decision rests on the extension alone; the file's contents are never
                    // read.
                    return MimeUtility.GetMimeMapping(path).StartsWith("image/",StringComparison.OrdinalIgnoreCase);
                }
            }
            // A missing file or a non-string value gives UnsetValue rather than false.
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
