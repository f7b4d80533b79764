/*
 * Converts a note's Markdown text into WPF FlowDocument blocks. Transform splits the text into
 * lines and hands them to ParseBlocks, which tests each line against the block patterns in a fixed
 * order and consumes one block at a time. The lines of each list item are parsed again through
 * ParseBlocks, which is how blocks nest. Inline text goes through ParseInlines, which scans
 * character by character and recurses into links and emphasis. The base font size set by Transform
 * is instance state read by every nested call, and the internal Make and Apply helpers build the
 * same blocks for other callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Storage;

namespace AlvoLio.Markup
{
    /// <summary>
    /// Turns the Markdown text of a note into FlowDocument blocks: headers, emphasis, lists, check
    /// lists, quotes, code, links, rules and pictures from the note's assets. With TagEnabled the
    /// blocks carry the tags that MarkdownBuilder and InformationHelper read back.
    /// </summary>
    public class MarkdownParser
    {
        /// <summary>
        /// Group 1 holds the '#' run, whose length is the level, and group 2 holds the text. The
        /// text group is lazy, so a closing run of '#' after a space is dropped. Example: '## Title
        /// ##' gives level 2 and 'Title'; '#Title' has no space and is not a header.
        /// </summary>
        private static readonly Regex HeaderPattern = new Regex(@"^[ ]{0,3}(#{1,6})[ ]+(.*?)(?:[ ]+#+)?[ ]*$");
        /// <summary>
        /// The backreference requires three or more of the same mark, with spaces allowed between
        /// them: '- - -' and '***' match, '-*-' does not.
        /// </summary>
        private static readonly Regex RulePattern = new Regex(@"^[ ]{0,3}([-*_])([ ]*\1){2,}[ ]*$");
        /// <summary>
        /// ParseBlocks tries this before the bullet pattern, because every check-list line also
        /// matches BulletPattern; group 1 is the character inside the box.
        /// </summary>
        private static readonly Regex ChecklistPattern = new Regex(@"^[ ]{0,3}[-*+][ ]+\[([ xX])\][ ]+(.*)$");
        /// <summary>
        /// Any indentation is allowed, unlike the block patterns above, so nested items are
        /// recognised inside ParseList.
        /// </summary>
        private static readonly Regex BulletPattern = new Regex(@"^[ ]*[-*+][ ]+(.*)$");
        /// <summary>
        /// At most nine digits keeps int.Parse in ParseList within int range: 999,999,999 is below
        /// 2,147,483,647.
        /// </summary>
        private static readonly Regex NumberPattern = new Regex(@"^[ ]*(\d{1,9})[.)][ ]+(.*)$");
        private static readonly Regex PicturePattern = new Regex(@"^[ ]{0,3}!\[[^\]]*\]\(([^)\s]+)[^)]*\)[ ]*$");
        /// <summary>
        /// \G anchors the match at the index passed to Match, so the link must begin exactly there.
        /// Group 2 stops at whitespace, and anything after it up to ')', such as a title, is
        /// ignored.
        /// </summary>
        private static readonly Regex LinkPattern = new Regex(@"\G\[([^\]]+)\]\(([^)\s]+)[^)]*\)");
        private static readonly Regex EmojiPattern = new Regex(@"\G:([a-z0-9_+\-]+):");
        /// <summary>
        /// Two-character markers come first so that '**' is not taken as two '*' markers.
        /// </summary>
        private static readonly string[] EmphasisMarkers = { "**", "__", "~~", "*", "_" };
        /// <summary>
        /// Added to the base size by header level. With a 14-point document, levels 1 to 3 get 22,
        /// 18 and 16, and levels 4 to 6 stay at 14.
        /// </summary>
        private static readonly double[] HeaderSizes = { 8d, 4d, 2d, 0d, 0d, 0d };
        private static readonly FontFamily CodeFontFamily = new FontFamily("Consolas, Courier New");
        private static readonly Brush CodeBackground = new SolidColorBrush(Color.FromArgb(0x20, 0x80, 0x80, 0x80));

        /// <summary>
        /// Set by Transform before parsing and read for every header, nested ones included.
        /// </summary>
        private double fontSize;

        public MarkdownParser()
        {
        }

        /// <summary>
        /// Whether blocks and code spans get their tags ("Header1", "BulletedList", "Image", ...).
        /// </summary>
        public bool TagEnabled { get; set; }

        /// <summary>
        /// Appends the blocks of the note's text to the document; headers grow from the document's
        /// font size.
        /// </summary>
        public void Transform(FlowDocument document, NoteEntity noteEntity)
        {
            string text = TextUtils.Normalize(noteEntity.Text);

            // Blank text adds no block and leaves fontSize at the value from any earlier call.
            if (!string.IsNullOrWhiteSpace(text))
            {
                fontSize = document.FontSize;
                // The text is split only on '\n', and every line, blank ones included, reaches
                // ParseBlocks.
                document.Blocks.AddRange(ParseBlocks(text.Split('\n'), noteEntity));
            }
        }

        /// <summary>
        /// The document saved in the note's Styles, or null when they are empty or unreadable.
        /// </summary>
        internal static FlowDocument ReadStyles(NoteEntity noteEntity)
        {
            if (!string.IsNullOrWhiteSpace(noteEntity.Styles))
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(noteEntity.Styles)))
                    {
                        // 'as' returns null when the XAML root is not a FlowDocument; malformed
                        // XAML throws instead and is logged below.
                        return XamlReader.Load(stream) as FlowDocument;
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            return null;
        }

        /// <summary>
        /// A line of text between notes; PrintPreviewWindow shows or hides it by its tag.
        /// </summary>
        public static Block MakeDateSeparator(string text)
        {
            TextBlock textBlock = new TextBlock
            {
                Text = text,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 24, 0, 8)
            };

            // The tag is set whatever TagEnabled says, since this static helper has no parser
            // instance to ask.
            return new BlockUIContainer(textBlock) { Tag = "DateSeparator" };
        }

        private List<Block> ParseBlocks(IList<string> lines, NoteEntity noteEntity)
        {
            List<Block> blocks = new List<Block>();
            int i = 0;

            // Every branch advances i past at least one line, which is what ends the loop.
            while (i < lines.Count)
            {
                string line = lines[i];
                Match match;

                if (line.Length == 0)
                {
                    i++;
                }
                else if (line.TrimStart().StartsWith("```"))
                {
                    List<string> code = new List<string>();
                    // Text after the opening fence is ignored, and a fence with no closing line
                    // takes everything to the end.
                    for (i++; i < lines.Count && !lines[i].TrimStart().StartsWith("```"); i++)
                    {
                        code.Add(lines[i]);
                    }
                    // Steps over the closing fence; when the fence was unclosed, i passes the end
                    // and the loop stops.
                    i++;
                    blocks.Add(MakeCodeBlock(code));
                }
                else if (TextUtils.CountIndent(line) >= 4)
                {
                    // Indented code runs until a line with less indentation; blank lines inside
                    // stay, trailing ones go.
                    List<string> code = new List<string>();
                    while (i < lines.Count && TextUtils.TryDedentLine(lines[i], 4, out string dedented))
                    {
                        code.Add(dedented);
                        i++;
                    }
                    while (code.Count > 0 && code[code.Count - 1].Length == 0)
                    {
                        code.RemoveAt(code.Count - 1);
                    }
                    blocks.Add(MakeCodeBlock(code));
                }
                else if ((match = HeaderPattern.Match(line)).Success)
                {
                    Paragraph paragraph = new Paragraph();
                    paragraph.Inlines.AddRange(ParseInlines(match.Groups[2].Value, noteEntity));
                    // The group 1 length is the level, 1 to 6, which is the range HeaderSizes is
                    // indexed by.
                    ApplyHeader(paragraph, match.Groups[1].Length, fontSize);
                    blocks.Add(paragraph);
                    i++;
                }
                else if (RulePattern.IsMatch(line))
                {
                    blocks.Add(MakeHorizontalRule());
                    i++;
                }
                else if (line.TrimStart().StartsWith(">"))
                {
                    List<string> quote = new List<string>();
                    for (; i < lines.Count && lines[i].TrimStart().StartsWith(">"); i++)
                    {
                        // Only the first '>' and the spaces after it are removed, so '> > a'
                        // becomes the text '> a' and no nested quote is built.
                        quote.Add(lines[i].TrimStart().Substring(1).TrimStart());
                    }
                    Paragraph paragraph = MakeParagraph(quote, noteEntity);
                    ApplyBlockQuote(paragraph);
                    blocks.Add(paragraph);
                }
                else if ((match = ChecklistPattern.Match(line)).Success)
                {
                    Paragraph paragraph = new Paragraph();
                    // Checked for 'x' or 'X', since the pattern allows only those or a space.
                    paragraph.Inlines.Add(MakeCheckBox(match.Groups[1].Value != " "));
                    paragraph.Inlines.AddRange(ParseInlines(match.Groups[2].Value, noteEntity));
                    SetTag(paragraph, "Checklist");
                    blocks.Add(paragraph);
                    i++;
                }
                else if (BulletPattern.IsMatch(line) || NumberPattern.IsMatch(line))
                {
                    blocks.Add(ParseList(lines, ref i, noteEntity));
                }
                else if ((match = PicturePattern.Match(line)).Success)
                {
                    blocks.Add(MakeAttachment(ResolvePath(match.Groups[1].Value, noteEntity)));
                    i++;
                }
                else
                {
                    // Lines of a paragraph keep their breaks, as notes are written.
                    List<string> paragraph = new List<string>();
                    // The first line is always taken, so a line that no branch above matched still
                    // makes progress. Following lines join until one starts a block. An
                    // indented-code line is not a block start, so a four-space line under a
                    // paragraph continues that paragraph.
                    do
                    {
                        paragraph.Add(lines[i]);
                        i++;
                    }
                    while (i < lines.Count && !IsBlockStart(lines[i]));
                    blocks.Add(MakeParagraph(paragraph, noteEntity));
                }
            }
            return blocks;
        }

        private static bool IsBlockStart(string line)
        {
            string trimmed = line.TrimStart();

            // Check-list lines are covered here by BulletPattern.
            return line.Length == 0 || trimmed.StartsWith("```") || trimmed.StartsWith(">")
                || HeaderPattern.IsMatch(line) || RulePattern.IsMatch(line) || BulletPattern.IsMatch(line)
                || NumberPattern.IsMatch(line) || PicturePattern.IsMatch(line);
        }

        /// <summary>
        /// Items follow one another at the same indentation (blank lines between them allowed);
        /// lines indented deeper belong to the item above and are parsed as its own blocks, so
        /// lists nest.
        /// </summary>
        private List ParseList(IList<string> lines, ref int i, NoteEntity noteEntity)
        {
            // A line reaches here only after matching the bullet or number pattern, so not being a
            // bullet means numbered.
            bool numbered = !BulletPattern.IsMatch(lines[i]);
            Regex pattern = numbered ? NumberPattern : BulletPattern;
            Match match = pattern.Match(lines[i]);
            int indent = TextUtils.CountIndent(lines[i]);
            List list = new List { MarkerStyle = numbered ? TextMarkerStyle.Decimal : TextMarkerStyle.Disc };

            if (numbered)
            {
                // Math.Max turns a list starting at '0.' into one starting at 1.
                list.StartIndex = Math.Max(1, int.Parse(match.Groups[1].Value));
            }
            SetTag(list, numbered ? "NumberedList" : "BulletedList");

            while (true)
            {
                // The item text is the last group: index 1 for bullets, and index 2 for numbers,
                // whose group 1 holds the digits.
                Group content = match.Groups[match.Groups.Count - 1];
                List<string> item = new List<string> { content.Value };

                for (i++; i < lines.Count; i++)
                {
                    if (lines[i].Length == 0)
                    {
                        // A blank line stays in the item only when the next non-blank line is
                        // indented deeper than the marker; otherwise the item ends, and the
                        // trailing blanks are dropped.
                        int next = NextContentLine(lines, i);
                        if (next == lines.Count || TextUtils.CountIndent(lines[next]) <= indent)
                        {
                            break;
                        }
                        item.Add(string.Empty);
                    }
                    else if (TextUtils.CountIndent(lines[i]) > indent)
                    {
                        // content.Index is the column where the item text began, 2 for '- a' and 3
                        // for '1. a', and it is passed to dedent the continuation lines toward
                        // that column.
                        item.Add(TextUtils.DedentLineBestEffort(lines[i], content.Index));
                    }
                    else
                    {
                        break;
                    }
                }

                ListItem listItem = new ListItem();
                // The item's lines are parsed as a fresh document, so a deeper '- b' among them
                // starts a nested list.
                listItem.Blocks.AddRange(ParseBlocks(item, noteEntity));
                list.ListItems.Add(listItem);

                int following = NextContentLine(lines, i);
                // The list ends at the end of input, at a change of indentation, at a check-list
                // line, or at a marker of the other kind, so a '1.' after bullets at the same
                // indent starts a new list. The condition also reassigns match for the next item.
                if (following == lines.Count || TextUtils.CountIndent(lines[following]) != indent
                    || ChecklistPattern.IsMatch(lines[following]) || !(match = pattern.Match(lines[following])).Success)
                {
                    return list;
                }
                // Skips the blank lines between items.
                i = following;
            }
        }

        private static int NextContentLine(IList<string> lines, int i)
        {
            // Returns lines.Count when only blank lines remain.
            while (i < lines.Count && lines[i].Length == 0)
            {
                i++;
            }
            return i;
        }

        private Paragraph MakeParagraph(List<string> lines, NoteEntity noteEntity)
        {
            Paragraph paragraph = new Paragraph();

            for (int i = 0; i < lines.Count; i++)
            {
                if (i > 0)
                {
                    // Source line breaks are kept as LineBreak elements instead of joining the
                    // lines with spaces.
                    paragraph.Inlines.Add(new LineBreak());
                }
                paragraph.Inlines.AddRange(ParseInlines(lines[i], noteEntity));
            }
            return paragraph;
        }

        private Paragraph MakeCodeBlock(List<string> lines)
        {
            Paragraph paragraph = new Paragraph();

            for (int i = 0; i < lines.Count; i++)
            {
                if (i > 0)
                {
                    paragraph.Inlines.Add(new LineBreak());
                }
                paragraph.Inlines.Add(new Run(lines[i]));
            }
            ApplyCodeBlock(paragraph);
            return paragraph;
        }

        /// <summary>
        /// Code spans, pictures, links, ":keyword:" emojis (an unknown keyword stays as written),
        /// "**bold**", "*italic*", "__underline__" and "~~strikethrough~~", as MarkdownBuilder
        /// writes them; a backslash keeps the next mark as text.
        /// </summary>
        private List<Inline> ParseInlines(string text, NoteEntity noteEntity)
        {
            List<Inline> inlines = new List<Inline>();
            StringBuilder plain = new StringBuilder();
            int i = 0;

            while (i < text.Length)
            {
                char ch = text[i];
                Inline inline = null;
                int next = i + 1;
                Match match;

                // Only characters in this set are unescaped; a backslash before any other
                // character stays in the text.
                if (ch == '\\' && i + 1 < text.Length && "\\`*_~[]()!:#>-+.".IndexOf(text[i + 1]) >= 0)
                {
                    plain.Append(text[i + 1]);
                    i += 2;
                    continue;
                }
                // The closing backtick must lie beyond i + 1, so '``' stays literal. Example:
                // '`ab`' at 0 gives next 4 and the substring from 1 of length 2, which is 'ab'.
                // Code content is not parsed further.
                if (ch == '`' && text.IndexOf('`', i + 1) > i + 1)
                {
                    next = text.IndexOf('`', i + 1) + 1;
                    Span span = new Span(new Run(text.Substring(i + 1, next - i - 2)));
                    ApplyInlineCode(span);
                    inline = span;
                }
                else if (ch == '!' && (match = LinkPattern.Match(text, i + 1)).Success)
                {
                    next = i + 1 + match.Length;
                    inline = new InlineUIContainer(MakeAttachmentElement(ResolvePath(match.Groups[2].Value, noteEntity)));
                }
                else if (ch == '[' && (match = LinkPattern.Match(text, i)).Success)
                {
                    next = i + match.Length;
                    // Tag keeps the raw target. NavigateUri is set only for absolute URIs, so a
                    // relative target leaves the hyperlink without one.
                    Hyperlink hyperlink = new Hyperlink { Tag = match.Groups[2].Value };
                    hyperlink.Inlines.AddRange(ParseInlines(match.Groups[1].Value, noteEntity));
                    if (Uri.TryCreate(match.Groups[2].Value, UriKind.Absolute, out Uri uri))
                    {
                        hyperlink.NavigateUri = uri;
                    }
                    inline = hyperlink;
                }
                else if (ch == ':' && (match = EmojiPattern.Match(text, i)).Success && EmojiTable.TryGet(match.Groups[1].Value, out string emoji))
                {
                    plain.Append(emoji);
                    i += match.Length;
                    continue;
                }
                else
                {
                    foreach (string marker in EmphasisMarkers)
                    {
                        // FindClosingMarker returns -1 when the marker does not close, and a
                        // closer it finds always lies after the opener, so 'close > 0' means
                        // found.
                        int close = FindClosingMarker(text, i, marker);
                        if (close > 0)
                        {
                            Span span = new Span();
                            // The inner text is parsed again, so markers nest. Example: '**a
                            // _b_**' closes at 7, and its inner text 'a _b_' yields an italic 'b'.
                            span.Inlines.AddRange(ParseInlines(text.Substring(i + marker.Length, close - i - marker.Length), noteEntity));
                            if (marker == "**")
                                span.FontWeight = FontWeights.Bold;
                            else if (marker == "__")
                                span.TextDecorations = TextDecorations.Underline;
                            else if (marker == "~~")
                                span.TextDecorations = TextDecorations.Strikethrough;
                            else
                                span.FontStyle = FontStyles.Italic;
                            // Scanning resumes after the closing marker.
                            next = close + marker.Length;
                            inline = span;
                            break;
                        }
                    }
                }

                if (inline == null)
                {
                    plain.Append(ch);
                    i++;
                    continue;
                }
                // Pending plain text is flushed first, so runs and inlines keep the order of the
                // source.
                if (plain.Length > 0)
                {
                    inlines.Add(new Run(plain.ToString()));
                    plain.Clear();
                }
                inlines.Add(inline);
                i = next;
            }
            if (plain.Length > 0)
            {
                inlines.Add(new Run(plain.ToString()));
            }
            return inlines;
        }

        /// <summary>
        /// Where the marker opening at start closes, or -1. The text inside must neither begin nor
        /// end with a space, and "_" does not open inside a word (snake_case stays).
        /// </summary>
        private static int FindClosingMarker(string text, int start, string marker)
        {
            int from = start + marker.Length;

            // Returns -1 when the text at start is not this marker, when nothing follows the
            // marker, or when a space follows it.
            if (string.CompareOrdinal(text, start, marker, 0, marker.Length) != 0 || from >= text.Length || char.IsWhiteSpace(text[from])
                || (marker[0] == '_' && start > 0 && char.IsLetterOrDigit(text[start - 1])))
            {
                return -1;
            }
            // Searching from from + 1 keeps at least one character inside. Example: '**a**' has
            // from 2 and finds the closer at 3, and ParseInlines then takes 'a'.
            int close = text.IndexOf(marker, from + 1, StringComparison.Ordinal);
            // A closer preceded by whitespace is skipped and the search moves on; a -1 from
            // IndexOf ends the loop.
            while (close > 0 && char.IsWhiteSpace(text[close - 1]))
            {
                close = text.IndexOf(marker, close + 1, StringComparison.Ordinal);
            }
            return close;
        }

        /// <summary>
        /// Relative paths ("assets/picture.png") are read from the note's bundle.
        /// </summary>
        private static string ResolvePath(string path, NoteEntity noteEntity)
        {
            if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri))
            {
                // A file URI becomes a local path, and other absolute URIs, such as web addresses,
                // pass through unchanged.
                return uri.IsFile ? uri.LocalPath : path;
            }
            // Example: 'assets/my%20pic.png' is unescaped and its slashes are replaced, giving
            // 'assets\my pic.png' under the note's bundle folder on Windows.
            return Path.Combine(DirectoryHelper.GetBundle(noteEntity), Uri.UnescapeDataString(path).Replace('/', Path.DirectorySeparatorChar));
        }

        private void SetTag(FrameworkContentElement element, string tag)
        {
            if (TagEnabled)
            {
                element.Tag = tag;
            }
        }

        #region Blocks the editor makes too

        /// <summary>
        /// A picture, or for any other file its name; the element's Tag keeps the path.
        /// </summary>
        internal Block MakeAttachment(string path)
        {
            FrameworkElement element = MakeAttachmentElement(path);
            BlockUIContainer container = new BlockUIContainer(element);

            // The tag follows the element that was built: 'Image' for pictures and 'File' for the
            // file name shown for anything else.
            SetTag(container, element is Image ? "Image" : "File");
            return container;
        }

        private static FrameworkElement MakeAttachmentElement(string path)
        {
            if (!FileHelper.IsImage(path))
            {
                return new TextBlock { Text = Path.GetFileName(path), Tag = path };
            }
            Image image = new Image
            {
                Tag = path,
                Stretch = Stretch.Uniform,
                StretchDirection = StretchDirection.DownOnly,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            try
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad reads the whole file at EndInit, so the file is not held open afterwards.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
                bitmapImage.EndInit();
                image.Source = bitmapImage;
            }
            catch (Exception e)
            {
                // A picture that fails to load leaves an Image with no Source, and the path stays
                // in Tag.
                Logs.Print(e);
            }
            return image;
        }

        internal Block MakeHorizontalRule()
        {
            BlockUIContainer container = new BlockUIContainer(new Separator());

            SetTag(container, "HorizontalRule");
            return container;
        }

        internal static Inline MakeCheckBox(bool isChecked)
        {
            CheckBox checkBox = new CheckBox
            {
                IsChecked = isChecked,
                Margin = new Thickness(0, 0, 6, 0)
            };

            return new InlineUIContainer(checkBox) { BaselineAlignment = BaselineAlignment.Center };
        }

        internal void ApplyHeader(Paragraph paragraph, int level, double baseFontSize)
        {
            // level must be 1 to 6 to index HeaderSizes, and headers from HeaderPattern always
            // are.
            paragraph.FontSize = baseFontSize + HeaderSizes[level - 1];
            paragraph.FontWeight = FontWeights.Bold;
            SetTag(paragraph, "Header" + level);
        }

        internal void ApplyBlockQuote(Paragraph paragraph)
        {
            paragraph.BorderBrush = Brushes.Gray;
            paragraph.BorderThickness = new Thickness(3, 0, 0, 0);
            paragraph.Padding = new Thickness(10, 0, 0, 0);
            SetTag(paragraph, "BlockQuote");
        }

        internal void ApplyCodeBlock(Paragraph paragraph)
        {
            paragraph.FontFamily = CodeFontFamily;
            paragraph.Background = CodeBackground;
            paragraph.Padding = new Thickness(8);
            SetTag(paragraph, "CodeBlock");
        }

        internal void ApplyInlineCode(Span span)
        {
            span.FontFamily = CodeFontFamily;
            span.Background = CodeBackground;
            SetTag(span, "InlineCode");
        }

        /// <summary>
        /// Takes a paragraph back to plain text: header, quote and code looks and the tag go.
        /// </summary>
        internal static void ClearBlockStyle(Paragraph paragraph)
        {
            // ClearValue removes the local values, so the paragraph falls back to inherited or
            // default ones.
            paragraph.ClearValue(TextElement.FontSizeProperty);
            paragraph.ClearValue(TextElement.FontWeightProperty);
            paragraph.ClearValue(TextElement.FontFamilyProperty);
            paragraph.ClearValue(TextElement.BackgroundProperty);
            paragraph.ClearValue(Block.BorderBrushProperty);
            paragraph.ClearValue(Block.BorderThicknessProperty);
            paragraph.ClearValue(Block.PaddingProperty);
            // The tag is cleared directly, whatever TagEnabled says.
            paragraph.Tag = null;
        }

        #endregion
    }
}
