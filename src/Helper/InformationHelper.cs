/*
 * Derives the statistics shown for a note: its location label, the device name, and word,
 * character, attachment and paragraph counts of a FlowDocument. The FlowDocument overloads pull
 * plain text out through a TextRange and pass it to the string overloads. The Information
 * converters call these methods and turn the counts into strings. GetFolder reads from the folder
 * and category managers, so they must already hold the note's folder and that folder's category.
 */
using AlvoLio.Entity;
using AlvoLio.Manager;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Documents;

namespace AlvoLio.Helper
{
    public class InformationHelper
    {
        /// <summary>
        /// Gets the folder.
        /// </summary>
        /// <param name="noteEntity">The note entity.</param>
        /// <returns></returns>
        public static string GetFolder(NoteEntity noteEntity)
        {
            StringBuilder builder = new StringBuilder();
            // A trashed or deleted note is labelled Trash without any manager lookup.
            if (noteEntity.Trashed || noteEntity.Deleted)
            {
                builder.Append("Trash");
            }
            else
            {
                FolderEntity folderEntity = FolderManager.GetInstance().Get(noteEntity.FolderId);
                CategoryEntity categoryEntity = CategoryManager.GetInstance().Get(folderEntity.CategoryId);
                // Builds a label such as "Work ‧ Drafts": the category name, a separator, then the
                // folder name.
                builder.Append(categoryEntity.Name).Append(" ‧ ").Append(folderEntity.Name);
            }

            return builder.ToString();
        }
        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <returns></returns>
        public static string GetDevice()
        {
            // Gives "Windows, " followed by the machine name, for example "Windows, DESKTOP1".
            return string.Join(", ", new string[] {"Windows", System.Environment.MachineName});
        }
        /// <summary>
        /// Counts the word.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        public static int CountWord(FlowDocument document)
        {
            TextRange textRange = new TextRange(document.ContentStart, document.ContentEnd);
            return CountWord(textRange.Text);
        }

        /// <summary>
        /// Counts the character.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        public static int CountCharacter(FlowDocument document)
        {
            TextRange textRange = new TextRange(document.ContentStart, document.ContentEnd);
            return CountCharacter(textRange.Text);
        }

        /// <summary>
        /// Counts the attachment.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        public static int CountAttachment(FlowDocument document)
        {
            int count = 0;
            // A Section is walked into, so its nested blocks count too. Any other block counts
            // once if its Tag is exactly the string Image or File, compared case-sensitively.
            // Blocks inside a List or Table are not visited.
            void Detect(Block block)
            {
                if (block is Section section)
                {
                    foreach (Block item in section.Blocks)
                    {
                        Detect(item);
                    }
                }
                else
                {
                    var tag = block.Tag as string;
                    if (!string.IsNullOrWhiteSpace(tag))
                    {
                        if ("Image".Equals(tag) || "File".Equals(tag))
                        {
                            count++;
                        }
                    }
                }
            }

            foreach (Block block in document.Blocks)
            {
                Detect(block);
            }

            return count;
        }

        /// <summary>
        /// Counts the paragraph.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        public static int CountParagraph(FlowDocument document)
        {
            // Counts only top-level blocks: a Section holding three paragraphs counts as one, and
            // so does a List or Table.
            return document.Blocks.Count;
        }

        /// <summary>
        /// Counts the character.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static int CountCharacter(string value)
        {
            var charcount = 0;
            var charArray = value.ToCharArray();
            for (var i = 0; i < charArray.Length; i++)
            {
                // Every non-whitespace char counts, so "a b\n" gives 2. A character outside the
                // Basic Multilingual Plane counts as two because it is stored as two chars.
                if (!char.IsWhiteSpace(charArray[i]))
                {
                    charcount += 1;
                }
            }

            return charcount;
        }

        /// <summary>
        /// Counts the word.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static int CountWord(string value)
        {
            int count = 0;
            // An empty or whitespace-only value returns 0.
            if (!string.IsNullOrWhiteSpace(value))
            {
                RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant;
                string target = value.Replace("\\s", string.Empty);
                char[] chs = target.ToCharArray();
                foreach (var it in chs)
                {
                    // ASCII letters and digits are skipped because whole Latin words are counted
                    // by the regex after the loop; digits are counted by neither step.
                    if (it >= '0' && it <= '9')
                    {
                        continue;
                    }

                    if (it >= 'a' && it <= 'z')
                    {
                        continue;
                    }

                    if (it >= 'A' && it <= 'Z')
                    {
                        continue;
                    }

                    // Each remaining char adds one if it falls in U+4E00–U+9FA5, U+0800–U+4E00 or
                    // U+AC00–U+D7FF. Anything else, such as punctuation, adds nothing.
                    if (Regex.IsMatch(it.ToString(), "[\\u4e00-\\u9fa5]+", options))
                    {
                        count++;
                    }
                    else if (Regex.IsMatch(it.ToString(), "[\\u0800-\\u4e00]+", options))
                    {
                        count++;
                    }
                    else if (Regex.IsMatch(it.ToString(), "[\\uac00-\\ud7ff]+", options))
                    {
                        count++;
                    }
                }

                // Every run of ASCII letters and hyphens between word boundaries then adds one.
                // For example, "well-known test 42" adds 2 here and nothing in the loop.
                System.Text.RegularExpressions.MatchCollection wordMatches = System.Text.RegularExpressions.Regex.Matches(value, "\\b[a-zA-Z-]+\\b");
                count += wordMatches.Count;
            }

            return count;
        }
    }
}
