/*
 * Converts a WPF FlowDocument into markdown text. Build walks the top-level blocks and hands each
 * one to ParseBlock. ParseBlock picks the markup from the block's type and its string Tag,
 * recursing into sections. It uses ParseInline for paragraph and list text, and AppendBlockText as
 * a plain-text fallback. One StringBuilder is threaded through every call, so output follows
 * document order. Parse is separate from this pipeline and only filters blank note text.
 */
namespace AlvoLio.Markup;

using AlvoLio.Entity;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;

public class MarkdownBuilder
{
    /// <summary>
    /// The private constructor keeps callers from creating instances; every member is static.
    /// </summary>
    private MarkdownBuilder()
    {
    }

    /// <summary>
    /// Returns the text of the note, or an empty string if the text is blank
    /// </summary>
    /// <param name="noteEntity">The note the text belongs to</param>
    /// <param name="text">The text of the note</param>
    public static string Parse(NoteEntity noteEntity, string text)
    {
        // Whitespace-only text such as "  " gives an empty string, and any other text comes back
        // unchanged; the note argument does not affect the result.
        if (!string.IsNullOrWhiteSpace(text))
        {
            return text;
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds a markdown text from a FlowDocument
    /// </summary>
    public static string Build(FlowDocument document)
    {
        // This single builder is passed down through every recursive ParseBlock and ParseInline
        // call, so blocks appear in the same order as in the document.
        StringBuilder sb = new StringBuilder();

        foreach (Block block in document.Blocks)
        {
            // Each ParseBlock call ends with its own extra newline, so two plain paragraphs "a"
            // and "b" come out as "a", newline, newline, "b", newline, newline.
            ParseBlock(block, sb);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Parses a Block element into a markdown format
    /// </summary>
    /// <param name="block"></param>
    public static void ParseBlock(Block block, StringBuilder sb)
    {
        // A section writes no markup of its own, but it still gets the trailing newline after its
        // children, so nesting adds one more blank line per level.
        if (block is Section section)
        {
            foreach (Block childBlock in section.Blocks)
            {
                ParseBlock(childBlock, sb);
            }
        }
        else if (block is Paragraph paragraph)
        {
            // A Tag that is not a string reads as null and is treated like an untagged paragraph.
            string tag = block.Tag as string;

            // Content goes into its own builder so a prefix such as "# " or a checkbox marker can
            // be written before it.
            StringBuilder content = new StringBuilder();
            foreach (Inline inline in paragraph.Inlines)
            {
                // The checkbox container itself is skipped by ParseInline, so content holds only the
                // item text.
                ParseInline(inline, content);
            }

            // A tag that matches none of the branches below writes nothing for the paragraph,
            // leaving only the trailing newline.
            if (string.IsNullOrWhiteSpace(tag))
            {
                sb.Append(content).Append(Environment.NewLine);
            }
            else if ("Header1".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                sb.Append("# ").Append(content).Append(Environment.NewLine);
            }
            else if ("Header2".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                sb.Append("## ").Append(content).Append(Environment.NewLine);
            }
            else if ("Header3".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                sb.Append("### ").Append(content).Append(Environment.NewLine);
            }
            else if ("Header4".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                sb.Append("#### ").Append(content).Append(Environment.NewLine);
            }
            else if ("Header5".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                sb.Append("##### ").Append(content).Append(Environment.NewLine);
            }
            else if ("Header6".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                sb.Append("###### ").Append(content).Append(Environment.NewLine);
            }
            else if ("Checklist".Equals(tag, StringComparison.OrdinalIgnoreCase) || "ChecklistChecked".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                // The mark comes from the checkbox in the first inline, not from whether the tag
                // is Checklist or ChecklistChecked; an unset (null) IsChecked writes an empty box.
                // Without a checkbox there, the text is written with no list prefix.
                InlineUIContainer? check = paragraph.Inlines.FirstOrDefault() as InlineUIContainer;
                if (check != null && check.Child is CheckBox box)
                {
                    if (box.IsChecked == true)
                    {
                        sb.Append("- [x] ").Append(content).Append(Environment.NewLine);
                    }
                    else
                    {
                        sb.Append("- [ ] ").Append(content).Append(Environment.NewLine);
                    }
                }
                else
                {
                    sb.Append(content).Append(Environment.NewLine);
                }
            }
            else if ("BlockQuote".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                sb.Append("> ").Append(content).Append(Environment.NewLine);
            }
            else if ("CodeBlock".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                // Line breaks inside the paragraph became newlines in ParseInline, so multi-line
                // code stays between the two fences.
                sb.Append("```").Append(Environment.NewLine)
                  .Append(content).Append(Environment.NewLine)
                  .Append("```").Append(Environment.NewLine);
            }
        }
        else if (block is List list)
        {
            string tag = block.Tag as string;
            // Within an item, each paragraph is rendered through its inlines and ends with a
            // newline, and other blocks become plain text. The "* " prefix goes only before the
            // item's first line.
            if ("BulletedList".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                foreach (ListItem item in list.ListItems)
                {
                    StringBuilder liContent = new StringBuilder();
                    foreach (Block itemBlock in item.Blocks)
                    {
                        if (itemBlock is Paragraph itemParagraph)
                        {
                            foreach (Inline inline in itemParagraph.Inlines)
                            {
                                ParseInline(inline, liContent);
                            }
                            liContent.Append(Environment.NewLine);
                        }
                        else
                        {
                            AppendBlockText(itemBlock, liContent);
                        }
                    }
                    sb.Append("* ").Append(liContent);
                }
            }
            else if ("NumberedList".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                // Pre-incrementing at the append numbers the items 1, 2, 3 and so on; the list's
                // own start index is not read.
                int counter = 0;
                foreach (ListItem item in list.ListItems)
                {
                    StringBuilder liContent = new StringBuilder();
                    foreach (Block itemBlock in item.Blocks)
                    {
                        if (itemBlock is Paragraph itemParagraph)
                        {
                            foreach (Inline inline in itemParagraph.Inlines)
                            {
                                ParseInline(inline, liContent);
                            }
                            liContent.Append(Environment.NewLine);
                        }
                        else
                        {
                            AppendBlockText(itemBlock, liContent);
                        }
                    }
                    sb.Append(++counter).Append(". ").Append(liContent);
                }
            }
            else if ("Checklist".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                foreach (ListItem item in list.ListItems)
                {
                    StringBuilder liContent = new StringBuilder();
                    foreach (Block itemBlock in item.Blocks)
                    {
                        if (itemBlock is Paragraph itemParagraph)
                        {
                            foreach (Inline inline in itemParagraph.Inlines)
                            {
                                ParseInline(inline, liContent);
                            }
                            liContent.Append(Environment.NewLine);
                        }
                        else
                        {
                            AppendBlockText(itemBlock, liContent);
                        }
                    }
                    // Every item here is written with an empty box, whatever state its content
                    // holds.
                    sb.Append("- [ ] ").Append(liContent);
                }
            }
            else
            {
                // A list with any other tag is written as its plain text, without list markers.
                AppendBlockText(list, sb);
            }
        }
        else if (block is Table)
        {
            // Tables are not supported
        }
        else if (block is BlockUIContainer container)
        {
            string tag = block.Tag as string;
            if ("Image".Equals(tag, StringComparison.OrdinalIgnoreCase)
                    || "File".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                // The image or file path is kept on the container's child element Tag, not on the
                // block.
                if (container.Child is FrameworkElement element)
                {
                    string? path = element.Tag as string;
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        // A path already starting with "assets/" is kept as written; any other
                        // path is cut to its file name under "Assets/". For example,
                        // C:\pics\cat.png becomes ![](Assets/cat.png). Files use the same image
                        // syntax as images.
                        if (path.StartsWith("assets/", StringComparison.OrdinalIgnoreCase))
                        {
                            sb.Append($"![]({path})")
                              .Append(Environment.NewLine);
                        }
                        else
                        {
                            string fileName = Path.GetFileName(path);
                            sb.Append($"![](Assets/{fileName})")
                              .Append(Environment.NewLine);
                        }
                    }
                }
            }
            else if ("HorizontalRule".Equals(tag, StringComparison.OrdinalIgnoreCase))
            {
                sb.Append("---").Append(Environment.NewLine);
            }
        }
        else
        {
            AppendBlockText(block, sb);
        }
        // Every block, including tables and paragraphs with unknown tags that wrote nothing, ends
        // with this newline, so empty blocks still leave a blank line.
        sb.Append(Environment.NewLine);
    }

    /// <summary>
    /// Appends the visible text of a block to the StringBuilder.
    /// </summary>
    /// <param name="block"></param>
    /// <param name="sb"></param>
    private static void AppendBlockText(Block block, StringBuilder sb)
    {
        // TextRange.Text yields only the plain characters, so any formatting inside the block is
        // dropped.
        TextRange textRange = new TextRange(block.ContentStart, block.ContentEnd);
        if (!textRange.IsEmpty)
        {
            // An empty range adds nothing, not even a newline.
            sb.Append(textRange.Text).Append(Environment.NewLine);
        }
    }

    /// <summary>
    /// Writes an inline element to the the StringBuilder object.
    /// </summary>
    /// <param name="inline"></param>
    /// <param name="sb"></param>
    private static void ParseInline(Inline inline, StringBuilder sb)
    {
        if (inline is LineBreak)
        {
            // Explicit line breaks inside a paragraph or list item become newlines in the
            // markdown.
            sb.Append(Environment.NewLine);
        } // Floater, Figure and UIContainers are not supported
        else if (!(inline is Floater || inline is Figure || inline is InlineUIContainer))
        {
            if (inline is Hyperlink hyperlink)
            {
                // The link text is read as plain text, so formatting inside the link is lost. The
                // Tag becomes the target, and a null Tag gives "[text]()".
                TextRange textRange = new TextRange(hyperlink.ContentStart, hyperlink.ContentEnd);
                if (!textRange.IsEmpty)
                {
                    sb.Append($"[{textRange.Text}]({hyperlink.Tag})");
                }
            }
            else if (inline is Run run)
            {
                // Run text is appended as it is, with no escaping of markdown characters.
                sb.Append(run.Text);
            }
            else if (inline is Span span)
            {
                // Opening markers are gathered here in a fixed order: code first, then bold or
                // italic, then one marker per decoration.
                StringBuilder spanTextStyle = new StringBuilder();

                if ("InlineCode".Equals(span.Tag as string, StringComparison.OrdinalIgnoreCase))
                {
                    spanTextStyle.Append("`");
                }

                // Bold and italic are exclusive here, so a span that is both is written as bold
                // only. A span with no bold, italic, code or decoration writes its children
                // unwrapped. The weight and style are the span's own, not ones it inherits from a
                // header or an enclosing bold or italic span.
                if (FontWeights.Bold.Equals(span.ReadLocalValue(TextElement.FontWeightProperty)))
                {
                    spanTextStyle.Append("**");
                }
                else if (FontStyles.Italic.Equals(span.ReadLocalValue(TextElement.FontStyleProperty)))
                {
                    spanTextStyle.Append("*");
                }
                // Decorations other than underline and strikethrough add no marker.
                foreach (TextDecoration textDecoration in span.TextDecorations)
                {
                    if (TextDecorationLocation.Underline == textDecoration.Location)
                    {
                        spanTextStyle.Append("__");
                    }
                    else if (TextDecorationLocation.Strikethrough == textDecoration.Location)
                    {
                        spanTextStyle.Append("~~");
                    }
                }
                if (spanTextStyle.Length > 0)
                {
                    sb.Append(spanTextStyle.ToString());
                }

                foreach (Inline childInline in span.Inlines)
                {
                    ParseInline(childInline, sb);
                }

                if (spanTextStyle.Length > 0)
                {
                    // The closing markers are the opening string reversed, so nested markers close
                    // in the right order. For example, code, bold and strikethrough open with
                    // "`**~~" and close with "~~**`".
                    sb.Append(new string(spanTextStyle.ToString().Reverse().ToArray()));
                }
            }
        }
        return;
    }
}
