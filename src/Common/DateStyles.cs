/*
 * Custom .NET date and time format strings for formatting and parsing. Quoted parts such as 'T'
 * and 'Z' are written as literal text, fff gives milliseconds, dddd and MMMM give the full day and
 * month names of the current culture, and HH is the 24-hour clock.
 */
namespace AlvoLio.Common
{
    public class DateStyles
    {
        public DateStyles() { }

        /// <summary>
        /// The quoted 'Z' is only a literal character and does not convert anything to UTC, so the
        /// value must already be in UTC for the text to be accurate.
        /// </summary>
        public static readonly string PATTERN_YYYY_MM_DD_T_HH_MM_SS_SSS_Z = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";
        public static readonly string PATTERN_YYYY_MM_DD = "yyyy/MM/dd";
        public static readonly string PATTERN_DDDD_HH_MM = "dddd ‧ HH:mm";
        public static readonly string PATTERN_YYYY_MM_DD_HH_MM_D = "yyyy/MM/dd HH:mm ‧ dddd";
        public static readonly string PATTERN_YYYY_MM_DD_HH_MM = "yyyy/MM/dd HH:mm";
        public static readonly string PATTERN_DD_MM_YYYY = "dd/MM/yyyy";
        public static readonly string PATTERN_MM_DD_YYYY_HH_MM = "MM/dd/yyyy HH:mm";
        public static readonly string PATTERN_MM_DD_YYYY_HH_MM_SS = "MM/dd/yyyy HH:mm:ss";
        public static readonly string PATTERN_MM_DD_YYYY = "MM/dd/yyyy";
        public static readonly string PATTERN_MMMM_YYYY_HH_MM = "MMMM, yyyy, HH:mm";
        public static readonly string PATTERN_MMMM_YYYY = "MMMM, yyyy";
        public static readonly string PATTERN_DDDD = "dddd";
        public static readonly string PATTERN_DD = "dd";
        public static readonly string PATTERN_DD_MM = "dd/MM";
        public static readonly string PATTERN_MM_DD = "MM/dd";
        public static readonly string PATTERN_HH_MM = "HH:mm";
    }
}
