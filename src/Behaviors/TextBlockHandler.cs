/*
 * Adds a FormattedText attached property that turns a small tag markup into TextBlock inlines.
 * When the value changes, FormattedTextChanged clears the block and passes the string to Traverse.
 * Traverse calls SplitIntoSections, which uses GetTokenInfo to cut the string into plain text and
 * complete top-level tagged sections. A lone tagged section becomes a Bold, Italic, Underline,
 * LineBreak, Hyperlink or image container around its recursively parsed content, and several
 * sections are gathered into one Span.
 */
namespace AlvoLio.Behaviors
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media.Imaging;
    using AlvoLio.Helper;

    public class TextBlockHandler
    {
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached(
            "FormattedText",
            typeof(string),
            typeof(TextBlockHandler),
            new UIPropertyMetadata(string.Empty, FormattedTextChanged));

        public static string GetFormattedText(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(FormattedTextProperty, value);
        }

        /// <summary>
        /// Recurses down the markup: each call maps one section to an inline or wraps several
        /// sections in a Span. Null or blank input yields no sections and therefore an empty Span.
        /// </summary>
        private static Inline Traverse(string value)
        {
            // Any start tag? Or we must be already at the inner value level
            var parts = SplitIntoSections(value);

            // Only a section?
            if (parts.Length.Equals(1))
            {
                var part = parts[0];
                if (GetTokenInfo(part, out var token, out var startIndex, out var endIndex))
                {
                    var tokenLength = token.Length;

                    // A section here starts with its token and ends with the matching close tag,
                    // which is one character longer, so the content length is the total minus
                    // twice the token length minus one. For "<b>hi</b>" that is 9 - 1 - 6 = 2,
                    // giving "hi". A self-closing tag spans exactly its token, so its content is
                    // null.
                    var innerPart = tokenLength.Equals(endIndex - startIndex)
                        ? null
                        : part.Substring(token.Length, part.Length - 1 - (token.Length * 2));

                    // Tag names are matched here regardless of case, but GetTokenInfo pairs only a
                    // close tag spelled exactly like the opening one, so "<B>x</b>" never forms a
                    // section.
                    switch (token.ToUpper())
                    {
                        case "<B>":
                        case "<BOLD>":
                            return new Bold(Traverse(innerPart));

                        case "<I>":
                        case "<ITALIC>":
                            return new Italic(Traverse(innerPart));

                        case "<U>":
                        case "<UNDERLINE>":
                            return new Underline(Traverse(innerPart));
                        case "<BR>":
                        case "<BR/>":
                        case "<LINEBREAK/>":
                            return new LineBreak();
                        case "<A>":
                        case "<LINK>":
                            var open = innerPart.IndexOf("{");
                            var close = innerPart.IndexOf("}");

                            // "{address}text"; content without braces is both address and text.
                            var uriPart = close < 0 ? innerPart : innerPart.Substring(open + 1, close - open - 1);

                            // With no closing brace, close is -1 and this takes the whole content;
                            // new Uri throws UriFormatException unless the address is absolute.
                            var textPart = innerPart.Substring(close + 1);
                            var hyperlink = new Hyperlink
                            {
                                NavigateUri = new Uri(uriPart),
                            };
                            // Following the link is left to the handler below, which passes the
                            // address to ProcessHelper.Open.
                            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
                            hyperlink.Inlines.Add(textPart);
                            return hyperlink;
                        case "<IMG>":
                        case "<IMAGE>":
                            // Create Image Element
                            var image = new Image();
                            // The content must be an absolute URI, and the image takes the
                            // bitmap's own Width and Height in device-independent units.
                            var bitmap = new BitmapImage(new Uri(innerPart));

                            image.Source = bitmap;
                            image.Width = bitmap.Width;
                            image.Height = bitmap.Height;
                            return new InlineUIContainer
                            {
                                Child = image
                            };
                        default:
                            // An unknown tag name falls back to a Run that shows the whole
                            // section, tags included.
                            return new Run(part);
                    }
                }
                return new Run(part);
            }

            // Multiple inners
            var span = new Span();
            foreach (var part in parts)
            {
                span.Inlines.Add(Traverse(part));
            }

            return span;
        }

        private static void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs args)
        {
            ProcessHelper.Open(args.Uri);
        }
        /// <summary>
        /// Finds the first '&lt;'…'&gt;' token and the index just past its matching close tag,
        /// counting nested repeats of the same token. For
        /// "&lt;b&gt;a&lt;b&gt;c&lt;/b&gt;&lt;/b&gt;" the counter rises to 2 at the two openings
        /// and falls to 0 at the two closings, so endIndex is 16. Returns false when a bracket is
        /// missing or out of order, or when the close tag never balances.
        /// </summary>
        private static bool GetTokenInfo(string value, out string token, out int startIndex, out int endIndex)
        {
            token = null;
            endIndex = -1;

            startIndex = value.IndexOf("<");
            var endToken = value.IndexOf(">");
            if (startIndex < 0)
            {
                return false;
            }

            if (endToken < 0)
            {
                return false;
            }

            if (endToken < startIndex)
            {
                return false;
            }

            token = value.Substring(startIndex, endToken - startIndex + 1);

            // Direct tag element like 'LineBreak'
            if (token.EndsWith("/>"))
            {
                endIndex = startIndex + token.Length;
                return true;
            }

            var closeTag = token.Insert(1, "/");
            var counter = 0;
            var currentStartIndex = 0;

            // Find match token counterpart
            do
            {
                var nextTag = value.IndexOf(token, currentStartIndex);
                var nextCloseTag = value.IndexOf(closeTag, currentStartIndex);

                // Open tag counter and next tag is ahead
                if (nextTag >= 0 && nextTag < nextCloseTag)
                {
                    counter++;
                    currentStartIndex = nextTag + token.Length;
                    continue;
                }

                // close token pending
                if (nextCloseTag >= 0 && counter > 0)
                {
                    // close tag counter
                    counter--;
                    currentStartIndex = nextCloseTag + closeTag.Length;
                    continue;
                }

                return false;
            }
            while (counter > 0);

            endIndex = currentStartIndex;
            return true;
        }

        /// <summary>
        /// Cuts the string into any leading plain text, each complete top-level tagged section, and
        /// the text after the last section. A remainder made only of whitespace is dropped, so
        /// "&lt;b&gt;a&lt;/b&gt; " yields a single section.
        /// </summary>
        private static string[] SplitIntoSections(string value)
        {
            var result = new List<string>();

            while (!string.IsNullOrWhiteSpace(value))
            {
                if (GetTokenInfo(value, out var token, out var startIndex, out var endIndex))
                {
                    // Leading value if any (<i>foo <b>bar</b></i>, <i> is leading)
                    if (startIndex > 0)
                    {
                        result.Add(value.Substring(0, startIndex));
                    }

                    result.Add(value.Substring(startIndex, endIndex - startIndex));
                    value = value.Substring(endIndex);
                }
                else
                {
                    result.Add(value);
                    value = string.Empty;
                }
            }

            return result.ToArray();
        }

        private static void FormattedTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (!(sender is TextBlock textBlock))
            {
                return;
            }

            // Resetting Text removes the inlines left by the previous value before the new ones
            // are added.
            textBlock.Text = string.Empty;

            var formattedText = args.NewValue as string;
            if (string.IsNullOrWhiteSpace(formattedText))
            {
                return;
            }

            textBlock.Inlines.Add(Traverse(formattedText));
        }
    }
}
