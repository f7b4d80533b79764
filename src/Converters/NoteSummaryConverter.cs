/*
 * Builds a note's preview as a list of WPF inlines from a multi-binding whose first value is the
 * note and whose second is the search keyword. With no keyword, or a keyword that is not found,
 * the preview is the first 1000 characters. When the keyword is found, the slice starts at the
 * first hit, and every case-insensitive occurrence inside it is set in bold. FormatLines runs
 * before the text is split into runs, so match positions refer to the formatted text.
 */
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace AlvoLio.Converters
{
    public class NoteSummaryConverter : IMultiValueConverter
    {
        private readonly int length = 1000;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            string FormatLines(string text)
            {
                try
                {
                    // Collapses two or more CRLF pairs, together with any whitespace before them,
                    // into one CRLF, so "a\r\n\r\n\r\nb" becomes "a\r\nb"; single line breaks stay
                    // as they are.
                    return Regex.Replace(text.Trim(), @"\s*(\r\n){2,}", "\r\n", RegexOptions.Multiline);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
                // If the replacement throws, the text is shown unformatted rather than failing the
                // binding.
                return text;
            }

            List<Inline> inlines = new List<Inline>();

            if (values is object[])
            {
                // values[0] should be a NoteEntity. Any other value, such as an unset value while
                // the binding initializes, reads as an empty note.
                string originalText = (values[0] as NoteEntity)?.Text;
                if (string.IsNullOrWhiteSpace(originalText))
                {
                    inlines.Add(new Run(Languages.EmptyNote));
                }
                else if (!(values[1] is string keyword) || string.IsNullOrWhiteSpace(keyword))
                {
                    inlines.Add(new Run { Text = FormatLines(originalText.Substring(0, originalText.Length > length ? length : originalText.Length)) });
                }
                else
                {
                    // This search is case-sensitive while the bold pass below ignores case, so the
                    // slice begins at the first exact-case hit.
                    int startIndex = originalText.IndexOf(keyword);
                    if (startIndex < 0)
                    {
                        inlines.Add(new Run { Text = FormatLines(originalText.Substring(0, originalText.Length > length ? length : originalText.Length)) });
                    }
                    else
                    {
                        // A hit within the first six characters keeps the note's start with no
                        // "..."; for example, a keyword at index 4 previews from 0, while one at
                        // index 50 shows "..." and then up to 1000 characters from index 50.
                        if (startIndex < 6)
                        {
                            startIndex = 0;
                        }

                        string text = FormatLines((startIndex == 0 ? string.Empty : "...") + originalText.Substring(startIndex, originalText.Length > startIndex + length ? length : originalText.Length - startIndex));
                        // Matches are searched in the preview text itself, so only hits inside the
                        // slice are bolded. The slice is formatted whole, so the spaces around a
                        // match stay.
                        MatchCollection matches = Regex.Matches(text, Regex.Escape(keyword), RegexOptions.IgnoreCase);
                        int index = 0;
                        foreach (Match match in matches)
                        {
                            // Plain text between the end of the previous match and this one; index
                            // then moves past the match.
                            string before = text.Substring(index, match.Index - index);
                            inlines.Add(new Run { Text = before });

                            inlines.Add(new Run { Text = match.Value, FontWeight = FontWeights.Bold });
                            index = match.Index + match.Length;
                        }

                        // Any text after the last match becomes a final plain run.
                        if (index < text.Length)
                        {
                            string after = text.Substring(index, text.Length - index);
                            inlines.Add(new Run { Text = after });
                        }
                    }
                }
            }

            return inlines;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo cultureInfo)
        {
            // One UnsetValue for each bound source, so neither the note nor the keyword is
            // updated.
            return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
        }
    }
}
