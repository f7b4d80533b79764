using System;

namespace AlvoLio.Helper
{
    /// <summary>
    /// Converts between Unix-millisecond timestamps and displayed local date strings.
    /// </summary>
    public class DateTimeHelper
    {
        /// <summary>
        /// Formats the specified milliseconds.
        /// </summary>
        /// <param name="milliseconds">The milliseconds.</param>
        /// <returns></returns>
        public static string Format(long milliseconds)
        {
            DateTime date = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
            // The "u" format with invariant info gives "yyyy-MM-dd HH:mm:ssZ". The value is local
            // time even though the string ends in Z.
            return date.ToString("u", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Formats the specified milliseconds.
        /// </summary>
        /// <param name="milliseconds">The milliseconds.</param>
        /// <param name="style">The style.</param>
        /// <returns></returns>
        public static string Format(long milliseconds, string style)
        {
            DateTime date = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
            // Formats with the current culture, so the output depends on the user's locale
            // settings.
            return date.ToString(style);
        }

        /// <summary>
        /// Currents this instance.
        /// </summary>
        /// <returns></returns>
        public static long Current()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }
    }
}
