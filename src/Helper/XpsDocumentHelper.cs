/*
 * Renders WPF content to XPS for preview or saving, and exports note content as JPEG, Markdown or
 * an HTML page. The Markdown and HTML exports read the RichTextBox on the calling thread and do
 * their file work in a thread pool task. They therefore return before the files are written and
 * report neither completion nor failure to the caller. When a note has attachments, the export
 * goes into a new folder named after the destination, and AttachmentHelper copies the attachments
 * into an Assets subfolder.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using MarkedNet;
using AlvoLio.Entity;
using AlvoLio.Export;
using AlvoLio.Markup;

namespace AlvoLio.Helper
{
    public class XpsDocumentHelper
    {
        /// <summary>
        /// A4 at 96 DIPs per inch: 210 mm / 25.4 * 96 ≈ 793.7 wide and 297 mm ≈ 1122.5 high.
        /// </summary>
        private static readonly PageMediaSize A4PaperSize = new(210 / 25.4 * 96, 297 / 25.4 * 96);

        /// <summary>
        /// Builds the XPS package in memory instead of in a file, and shows it in a DocumentViewer
        /// inside a new window.
        /// </summary>
        public static void Preview(Visual visual)
        {
            const string packageUri = @"memorystream://data.xps";
            using var stream = new MemoryStream();
            using var package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
            var ticket = new PrintTicket
            {
                PageMediaSize = A4PaperSize
            };
            var uri = new Uri(packageUri);
            // Registration must come before the XpsDocument is created, because the document finds
            // the package through this URI. The matching removal comes after the dialog closes.
            PackageStore.AddPackage(uri, package);
            var document = new XpsDocument(package, CompressionOption.Maximum, packageUri);
            XpsDocument.CreateXpsDocumentWriter(document).Write(visual, ticket);
            var viewer = new DocumentViewer
            {
                Document = document.GetFixedDocumentSequence()
            };
            var window = new Window
            {
                Content = viewer
            };
            // Modal, so that the package the viewer reads stays open until the window is closed.
            window.ShowDialog();
            // Runs only after the dialog returns; the using declarations then dispose the package
            // and the stream when the method exits.
            document.Close();
            PackageStore.RemovePackage(uri);
        }

        /// <summary>
        /// Deletes an existing file first so the XpsDocument starts empty instead of opening the
        /// old package.
        /// </summary>
        public static void Save(Visual visual, string destination, PageMediaSizeName sizeName)
        {
            if (File.Exists(destination))
                File.Delete(destination);
            var ticket = new PrintTicket
            {
                PageMediaSize = new PageMediaSize(sizeName)
            };
            using var document = new XpsDocument(destination, FileAccess.ReadWrite);
            try
            {
                // Forces layout at the element's actual size, or at Width and Height if it has not
                // been laid out. Content that is not on screen then still has a size to render at.
                if (visual is FrameworkElement ele)
                {
                    Size size = ele.ActualWidth > 0 ? new Size(ele.ActualWidth, ele.ActualHeight) : new Size(ele.Width, ele.Height);
                    ele.Measure(size);
                    ele.Arrange(new Rect(0, 0, size.Width, size.Height));
                }

                // Failures are logged, not thrown; the using declaration closes the document when
                // the method exits.
                XpsDocument.CreateXpsDocumentWriter(document).Write(visual, ticket);
            }
            catch (Exception exception)
            {
                Debug.Logs.Print(exception);
            }
        }

        public static void SaveAsMarkdown(NoteEntity noteEntity, RichTextBox textBox, string destination)
        {
            // Built before Task.Run because the FlowDocument belongs to the UI thread and cannot
            // be read from a pool thread.
            var markdown = MarkdownBuilder.Build(textBox.Document);
            Task.Run(() =>
            {
                // Without attachments, the Markdown goes straight to destination. With them, a
                // folder is created instead: for a destination ending "Note.md", with folders Note
                // and Note1 already present, root becomes Note2.
                if (string.IsNullOrWhiteSpace(noteEntity.Attachments))
                    TextGenerator.Create(destination, markdown);
                else
                {
                    var name = Path.GetFileNameWithoutExtension(destination);
                    var root = Path.Combine(Path.GetDirectoryName(destination), name);
                    var increment = 0;
                    while (Directory.Exists(root))
                        root = Path.Combine(Path.GetDirectoryName(destination), $"{name}{++increment}");
                    try
                    {
                        Directory.CreateDirectory(root);
                    }
                    catch (Exception exception)
                    {
                        Debug.Logs.Print(exception);
                    }

                    var assets = Path.Combine(root, "Assets");
                    try
                    {
                        Directory.CreateDirectory(assets);
                    }
                    catch (Exception exception)
                    {
                        Debug.Logs.Print(exception);
                    }

                    // Attachments are copied only if the Assets folder exists, because failures to
                    // create it above are only logged.
                    if (Directory.Exists(assets))
                        AttachmentHelper.Copy(noteEntity, assets);
                    // Inside the folder the text file is always named Text.Markdown, whatever the
                    // destination's name.
                    TextGenerator.Create(Path.Combine(root, "Text.Markdown"), markdown);
                }
            });
        }

        public static void SaveAsHtml(NoteEntity noteEntity, RichTextBox textBox, string destination)
        {
            // Unlike SaveAsMarkdown, this creates a folder on the calling thread every time, even
            // for notes without attachments.
            var name = Path.GetFileNameWithoutExtension(destination);
            var root = Path.Combine(Path.GetDirectoryName(destination), name);
            var increment = 0;
            while (Directory.Exists(root))
                root = Path.Combine(Path.GetDirectoryName(destination), $"{name}{++increment}");
            try
            {
                Directory.CreateDirectory(root);
            }
            catch (Exception exception)
            {
                Debug.Logs.Print(exception);
            }
            // MarkedNet converts the Markdown to HTML; the XHtml option makes it write empty
            // elements as self-closing tags.
            var marked = new Marked(new Options
            {
                XHtml = true
            });
            var content = marked.Parse(MarkdownBuilder.Build(textBox.Document));
            Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(noteEntity.Attachments))
                {
                    var assets = Path.Combine(root, "Assets");
                    try
                    {
                        Directory.CreateDirectory(assets);
                    }
                    catch (Exception exception)
                    {
                        Debug.Logs.Print(exception);
                    }

                    if (Directory.Exists(assets))
                        AttachmentHelper.Copy(noteEntity, assets);
                }

                try
                {
                    // Copies the stylesheet from the application's packaged resources into the
                    // folder, where the page links it by the relative name Style.css.
                    IO.Save(System.Windows.Application
                            .GetContentStream(new Uri("pack://application:,,,/Assets/Web/Style.css", UriKind.Absolute))
                            .Stream,
                        Path.Combine(root, "Style.css").Normalize());
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }

                // The page title is the destination's name without its extension, and the page is
                // saved inside the folder under the destination's file name.
                var builder = new System.Text.StringBuilder();
                builder.AppendLine("<!DOCTYPE html>");
                builder.AppendLine("<html>");
                builder.AppendLine("<header>");
                builder.AppendLine("<meta charset='utf-8'/>");
                builder.AppendLine("<link rel='stylesheet' type='text/css' href='Style.css'/>");
                builder.AppendLine("<title>");
                builder.Append(name);
                builder.AppendLine("</title>");
                builder.AppendLine("</header>");
                builder.AppendLine("<body>");
                builder.Append(content);
                builder.AppendLine("</body>");
                builder.AppendLine("</html>");
                TextGenerator.Create(Path.Combine(root, Path.GetFileName(destination)), builder.ToString());
            });
        }

        /// <summary>
        /// Lays the element out at its actual or declared size and renders it at 96 DPI into a
        /// bitmap whose pixel size is that size truncated to integers. It then saves the bitmap as
        /// JPEG at quality 95. Layout, rendering and file creation run outside the try, so their
        /// failures reach the caller; only encoding errors are logged.
        /// </summary>
        public static void SaveAsJpeg(FrameworkElement element, string destination)
        {
            Size size = element.ActualWidth > 0 ? new Size(element.ActualWidth, element.ActualHeight) : new Size(element.Width, element.Height);
            element.Measure(size);
            element.Arrange(new Rect(0, 0, size.Width, size.Height));
            var bitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Default);
            bitmap.Render(element);
            using var stream = new FileStream(destination, FileMode.Create);
            var encoder = new JpegBitmapEncoder();
            try
            {
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.QualityLevel = 95;
                encoder.Save(stream);
            }
            catch (Exception exception)
            {
                Debug.Logs.Print(exception);
            }
        }
    }
}
