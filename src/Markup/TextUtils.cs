/*
 * Measures and strips leading indentation, and normalizes text before markup processing. The
 * indent methods treat a tab as advancing to the next multiple of four columns. Normalize expands
 * tabs to a configurable width.
 */
using System.Linq;
using System.Text;

namespace AlvoLio.Markup
{
    public class TextUtils
    {
        public static int CountIndent(string line)
        {
            int indent = 0;

            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];

                // ((indent >> 2) + 1) << 2 moves to the next multiple of four, e.g. 2 becomes 4
                // and 4 becomes 8. Counting stops at the first other character, so a
                // whitespace-only line returns its full width.
                if (ch == '\t')
                    indent = (indent >> 2) + 1 << 2;
                else if (ch == ' ')
                    indent += 1;
                else
                    break;
            }
            return indent;
        }
        /// <summary>
        /// Removes up to indentCount columns of leading whitespace and stops early at text, so two
        /// spaces then x with 4 gives x. A tab may overshoot, so a tab then x with 2 also gives x.
        /// </summary>
        public static string DedentLineBestEffort(string line, int indentCount)
        {
            int pos = 0;
            int indent = 0;

            while (indent < indentCount && pos < line.Length)
            {
                char ch = line[pos];

                if (ch == '\t')
                {
                    pos++;
                    indent = (indent >> 2) + 1 << 2;
                }
                else if (ch == ' ')
                {
                    pos++;
                    indent++;
                }
                else
                    break;
            }
            return line.Substring(pos);
        }
        /// <summary>
        /// Like DedentLineBestEffort, but fails with a null result when text starts before
        /// indentCount columns are consumed. A line made only of whitespace, or empty, still
        /// succeeds.
        /// </summary>
        public static bool TryDedentLine(string line, int indentCount, out string dedentedLine)
        {
            int pos = 0;
            int indent = 0;

            while (indent < indentCount && pos < line.Length)
            {
                char ch = line[pos];

                if (ch == '\t')
                {
                    pos++;
                    indent = (indent >> 2) + 1 << 2;
                }
                else if (ch == ' ')
                {
                    pos++;
                    indent++;
                }
                else
                {
                    // For example, two spaces then x with indentCount 4 fails here, because x is
                    // reached at column 2.
                    dedentedLine = null;
                    return false;
                }
            }
            dedentedLine = line.Substring(pos);
            return true;
        }
        /// <summary>
        /// Null or whitespace-only input is returned unchanged. Otherwise line endings become \n,
        /// tabs become spaces and the result ends with extra blank lines.
        /// </summary>
        public static string Normalize(string text, int tabWidth = 4)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }
            StringBuilder normalized = new StringBuilder(text.Length);
            StringBuilder line = new StringBuilder();

            bool isInLine = false;

            for (int i = 0; i < text.Length; i++)
            {
                switch (text[i])
                {
                    // The \x1A character is dropped wherever it occurs.
                    case '\x1A':
                        continue;
                    case '\n':
                        if (isInLine)
                        {
                            normalized.Append(line);
                        }
                        normalized.Append('\n');
                        line.Length = 0;
                        isInLine = false;
                        continue;
                    // A \r followed by \n is skipped so the \n ends the line once. A lone \r ends
                    // a line itself, but a \r as the very last character is dropped without a line
                    // break.
                    case '\r':
                        if (i < text.Length - 1 && text[i + 1] != '\n')
                        {
                            if (isInLine)
                            {
                                normalized.Append(line);
                            }
                            normalized.Append('\n');
                            line.Length = 0;
                            isInLine = false;
                        }
                        continue;
                    case '\t':
                        // Pads to the next tab stop measured from the line's current length, so
                        // with width 4, ab then a tab gives ab plus two spaces.
                        int width = tabWidth - line.Length % tabWidth;
                        for (int j = 0; j < width; j++)
                        {
                            line.Append(' ');
                        }
                        continue;
                    case '\v':
                    case '\f':
                        if (!isInLine && text[i] != ' ')
                        {
                            isInLine = true;
                        }
                        line.Append(text[i]);
                        continue;
                    default:
                        // Neither spaces nor tabs set isInLine, so a line holding only blanks is
                        // emitted as an empty line.
                        if(!isInLine && text[i] != ' '){
                            isInLine = true;
                        }
                        line.Append(text[i]);
                        continue;
                }
            }
            if (isInLine)
            {
                normalized.Append(line);
            }
            // This break plus the two appended ones make the output end in at least three
            // newlines: a becomes a followed by three \n, and a\n becomes a followed by four.
            normalized.Append('\n');
            return normalized.Append("\n\n").ToString();
        }
    }
}
