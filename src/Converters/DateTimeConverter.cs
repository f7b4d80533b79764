/*
 * Formats a Unix-millisecond timestamp or a DateTime as text through DateTimeHelper.Format, using
 * the binding's ConverterParameter as the format string. A blank or missing parameter falls back
 * to "F", and any other value type gives DependencyProperty.UnsetValue.
 */
using AlvoLio.Common;
using AlvoLio.Helper;
using AlvoLio.Localization;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class DateTimeConverter : IValueConverter
    {
        private static readonly DateTime MinimumValue = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));

        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // A non-string parameter becomes null here and is then treated like a blank one.
            string format = parameter as string;

            if (value is long timeStamp)
            {
                if (timeStamp < MinimumValue.Millisecond)
                {
                    timeStamp = MinimumValue.Millisecond;
                }
                return DateTimeHelper.Format(timeStamp, string.IsNullOrWhiteSpace(format) ? "F" : format);
            }
            else if (value is DateTime dateTime)
            {
                // A DateTime is first turned into Unix milliseconds so both branches reach the
                // same formatter; its Kind decides which offset DateTimeOffset applies.
                DateTimeOffset dateTimeOffset = new DateTimeOffset(dateTime);
                return DateTimeHelper.Format(dateTimeOffset.ToUnixTimeMilliseconds(), string.IsNullOrWhiteSpace(format) ? "F" : format);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Reads the short date pattern of the current thread's culture, not the culture passed to
        /// Convert.
        /// </summary>
        public string GetShortDatePattern()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }
    }
}
