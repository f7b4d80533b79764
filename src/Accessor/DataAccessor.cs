/*
 * Base class for the accessors, giving them helpers that prepare user text before it is pasted
 * into SQL strings. EscapeText is for values inside quoted literals, and EscapeKeywords is for
 * LIKE patterns that use '/' as the escape character. Both end with CheckNull, so null or blank
 * input always comes back as an empty string rather than null.
 */
using System;
using System.Text.RegularExpressions;

namespace AlvoLio.Accessor
{
    public class DataAccessor
    {
        public DataAccessor()
        {
        }

        /// <summary>
        /// Returns the text unchanged unless it is null, empty or only whitespace, in which case it
        /// returns string.Empty; "   " becomes "".
        /// </summary>
        public string CheckNull(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                return text;

            return string.Empty;
        }

        /// <summary>
        /// Strips control characters U+0000–U+0008, U+000B, U+000C and U+000E–U+001F. Tab, line
        /// feed and carriage return are kept, so multi-line text survives.
        /// </summary>
        public static string ReplaceHexadecimalSymbols(string text)
        {
            string re = "[\x00-\x08\x0B\x0C\x0E-\x1F]";
            return Regex.Replace(text, re, string.Empty, RegexOptions.Compiled);
        }

        /// <summary>
        /// SQL
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string EscapeText(string text)
        {
            // Doubling single quotes keeps the value inside one SQL string literal, so O'Neil
            // becomes O''Neil.
            if (!string.IsNullOrWhiteSpace(text))
            {
                text = text.Replace("'", "''");
                text = ReplaceHexadecimalSymbols(text);
            }

            return CheckNull(text);
        }

        /// <summary>
        /// SQL
        /// </summary>
        /// <param name="keywords"></param>
        /// <returns></returns>
        public string EscapeKeywords(string keywords)
        {
            if (!string.IsNullOrWhiteSpace(keywords))
            {
                try
                {
                    // The slash is doubled first. If it were doubled later, the slashes just added
                    // before other characters would be doubled too, and % would turn into //%
                    // instead of /%.
                    keywords = keywords.Replace("/", "//");
                    // Quotes are doubled rather than slash-escaped because the pattern also sits
                    // inside a quoted SQL literal.
                    keywords = keywords.Replace("'", "''");
                    keywords = keywords.Replace("[", "/[");
                    keywords = keywords.Replace("]", "/]");
                    // Example: 50%_off becomes 50/%/_off, so the search matches those characters
                    // literally instead of treating them as LIKE wildcards.
                    keywords = keywords.Replace("%", "/%");
                    keywords = keywords.Replace("&", "/&");
                    keywords = keywords.Replace("_", "/_");
                    keywords = keywords.Replace("(", "/(");
                    keywords = keywords.Replace(")", "/)");
                }
                catch (Exception e)
                {
                    Debug.Logs.Print(e);
                }
            }

            return CheckNull(keywords);
        }
    }
}
