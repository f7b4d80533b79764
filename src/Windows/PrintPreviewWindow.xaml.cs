/*
 * Shows notes in a print preview. A single note, or all notes of a folder, is loaded on a
 * background task and then rendered on the UI thread into one RichTextBox document, either from
 * each note's stored XAML or through the Markdown parser, with optional date separators. The
 * option controls change font, size, alignment, line height, date visibility and paper size, and
 * each writes its value into the application settings. Those settings are saved with the window
 * bounds when the window closes. The paper choice sets both the print ticket and the preview
 * width, and printing reuses that width so pages match the preview.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using AlvoLio.Common;
using AlvoLio.Debug;
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Localization;
using AlvoLio.Manager;
using AlvoLio.Markup;
using AlvoLio.Model;
using AlvoLio.Purchase;
using PaperKind = System.Drawing.Printing.PaperKind;
using Settings = AlvoLio.Properties.Settings;

namespace AlvoLio.Windows
{
    /// <summary>
    /// Interaction logic for PrintPreviewWindow.xaml
    /// </summary>
    public partial class PrintPreviewWindow : Window
    {
        /// <summary>
        /// Raised when the folder chooser opened from this window asks for these actions; failures
        /// in subscribers are logged and do not reach the chooser.
        /// </summary>
        public event CategoryEventHandler CreateCategory;
        public event CategoryEventHandler EditCategory;
        public event FolderEventHandler CreateFolder;
        public event FolderEventHandler RenameFolder;
        private FolderViewModel folderModel;
        /// <summary>
        /// Paper size preselected once the list of printer sizes is filled; it is not changed
        /// anywhere in this class.
        /// </summary>
        private PageMediaSizeName mediaSizeName = PageMediaSizeName.ISOA4;
        /// <summary>
        /// Kept for the window's lifetime so the paper size written into its PrintTicket is still
        /// there when Print is pressed.
        /// </summary>
        private readonly PrintDialog printDialog = new PrintDialog();
        /// <summary>
        /// Lists the notes of a folder; it is called from background tasks here.
        /// </summary>
        private readonly QueryManager queryManager = new QueryManager();

        public PrintPreviewWindow()
        {
            InitializeComponent();
            WindowHelper.BindSystemCommand(this);
            WindowHelper.ApplyStyle(this);
            // Starts with the print settings the options below write; each selection applies its own.
            this.ComboBoxFontFamily.SelectedValue = Settings.Default.PrintPreviewFontFamily;
            this.ComboBoxFontSize.SelectedValue = Convert.ToString(Settings.Default.PrintPreviewFontSize);
            this.ComboBoxTextAlignment.SelectedValue = Settings.Default.PrintPreviewTextAlignment;
            this.RichTextBoxContent.Document.LineHeight = Settings.Default.PrintPreviewLineHeight;
            this.ToggleButtonDate.IsChecked = Settings.Default.PrintPreviewShowDate;
        }

        /// <summary>
        /// The folder lookup runs off the UI thread, and the result is a one-item list holding just
        /// this note. Load touches UI elements, so the continuation marshals back through the
        /// Dispatcher, and it is skipped if the task faults or is cancelled.
        /// </summary>
        public PrintPreviewWindow(NoteViewModel noteModel) : this()
        {
            ProgressBarStatus.Visibility = Visibility.Visible;
            Task.Run(() =>
            {
                FolderEntity folderEntity = FolderManager.GetInstance().Get(noteModel.NoteEntity);
                FolderModel = FolderViewModel.Obtain(folderEntity);
                return new List<NoteEntity>()
                {
                    noteModel.NoteEntity
                };
            }).ContinueWith((task) =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ProgressBarStatus.Visibility = Visibility.Hidden;
                        Load(task.Result, Settings.Default.PrintPreviewShowDate);
                    }));
                }, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted |
                   TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// The document starts empty here, so Load appends to nothing and no Clear is needed,
        /// unlike the folder-change path in ButtonChoose_Click.
        /// </summary>
        public PrintPreviewWindow(FolderViewModel folderModel) : this()
        {
            FolderModel = folderModel;
            ProgressBarStatus.Visibility = Visibility.Visible;
            Task.Run(() => { return this.queryManager.List(folderModel.FolderEntity); }).ContinueWith((task) =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ProgressBarStatus.Visibility = Visibility.Hidden;
                        Load(task.Result, Settings.Default.PrintPreviewShowDate);
                    }));
                }, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted |
                   TaskContinuationOptions.NotOnCanceled);
        }

        public FolderViewModel FolderModel
        {
            get
            {
                return this.folderModel;
            }
            set
            {
                this.folderModel = value;
            }
        }

        /// <summary>
        /// Appends every note in list order to the existing document. Callers that replace the
        /// content must clear the blocks first.
        /// </summary>
        private void Load(List<NoteEntity> list, bool showDate)
        {
            // With dates shown, the top padding is 0 because the date separator opens the page;
            // without them it is 24.
            this.RichTextBoxContent.Padding = new Thickness(16, showDate ? 0 : 24, 16, 24);
            MarkdownParser parser = new MarkdownParser() {TagEnabled = true};
            foreach (NoteEntity entity in list)
            {
                if (showDate)
                {
                    // Long date plus the culture's short time pattern, joined by the trailing
                    // space in the first format string.
                    string dateTime = DateTimeHelper.Format(entity.CreationDate, "dddd, MMMM dd, yyyy ") +
                                      DateTimeHelper.Format(entity.CreationDate, "t");
                    RichTextBoxContent.Document.Blocks.Add(MarkdownParser.MakeDateSeparator(dateTime));
                }

                // Styles holds a serialized FlowDocument. Notes without it, and notes whose XAML
                // fails to parse, are rendered from their content by the Markdown parser.
                if (string.IsNullOrWhiteSpace(entity.Styles))
                {
                    parser.Transform(RichTextBoxContent.Document, entity);
                }
                else
                {
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(entity.Styles)))
                    {
                        try
                        {
                            // If the parsed root is some other type, this note adds no blocks.
                            if (XamlReader.Load(stream) is FlowDocument document)
                            {
                                // ToArray takes a snapshot of the parsed blocks before they are
                                // added to the preview document, so the loop is not reading from
                                // the collection they leave.
                                this.RichTextBoxContent.Document.Blocks.AddRange(document.Blocks.ToArray());
                            }
                        }
                        catch
                        {
                            parser.Transform(RichTextBoxContent.Document, entity);
                        }
                    }
                }
            }

            // Loading can leave the view scrolled down; resetting it shows the first note.
            if (this.RichTextBoxContent.Parent is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToTop();
            }

            // Refreshes the word, character, paragraph and attachment counts bound to these Runs.
            // It is queued so it runs after this call's block additions have finished.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.RunWords.GetBindingExpression(Run.TextProperty).UpdateTarget();
                this.RunCharacters.GetBindingExpression(Run.TextProperty).UpdateTarget();
                this.RunParagraphs.GetBindingExpression(Run.TextProperty).UpdateTarget();
                this.RunAttachments.GetBindingExpression(Run.TextProperty).UpdateTarget();
            }));
        }

        /// <summary>
        /// Restores the size and position saved by Window_Closed. With no saved value, the window
        /// keeps the startup placement from its XAML.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
            string boundsData = Settings.Default.PrintPreviewWindowBounds;

            if (!string.IsNullOrWhiteSpace(boundsData))
            {
                try
                {
                    // The value is written with the invariant culture, e.g. "100,50,800,600" gives
                    // Left 100, Top 50, Width 800, Height 600. "Empty" parses to Rect.Empty, whose
                    // infinite extents fail every check below, so the window is centred.
                    Rect rect = Rect.Parse(boundsData);

                    if (rect.Width > 0)
                    {
                        this.Width = rect.Width;
                    }

                    if (rect.Height > 0)
                    {
                        this.Height = rect.Height;
                    }

                    // Position is reused only when both Left and Top are strictly positive and
                    // inside the virtual screen. A saved Left of 0 or a monitor that is no longer
                    // attached centres the window instead.
                    if (rect.Left > 0 && rect.Left < SystemParameters.VirtualScreenWidth &&
                        rect.Top > 0 && rect.Top < SystemParameters.VirtualScreenHeight)
                    {
                        this.Left = rect.Left;
                        this.Top = rect.Top;
                    }
                    else
                    {
                        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }

            // Queued on the Dispatcher so the window can finish loading before the printer is
            // queried.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The default queue is disposed at the end of this lambda.
                using var queue = LocalPrintServer.GetDefaultPrintQueue();
                var capabilities = queue.GetPrintCapabilities();
                foreach (PageMediaSize size in capabilities.PageMediaSizeCapability)
                {
                    if (size.PageMediaSizeName.HasValue)
                    {
                        // Only named sizes are listed, converted to PaperKind; sizes that map to
                        // Custom are left out.
                        PaperKind paper = size.PageMediaSizeName.Value.ToPaperKind();

                        if (paper != PaperKind.Custom)
                        {
                            ComboBoxPaper.Items.Add(paper);
                        }
                    }
                }

                // Setting the selection raises ComboBoxPaper_SelectionChanged, which applies the
                // size to the ticket and the preview width.
                ComboBoxPaper.SelectedItem = this.mediaSizeName.ToPaperKind();
            }));
        }

        /// <summary>
        /// Saves every setting the option handlers changed, not only the bounds. Save sits in
        /// finally so those values persist even if storing the bounds throws.
        /// </summary>
        private void Window_Closed(object sender, EventArgs args)
        {
            try
            {
                Rect rect = new Rect()
                {
                    Location = new Point(Left, Top),
                    Size = new Size(Width, Height)
                };

                Settings.Default.PrintPreviewWindowBounds =
                    Convert.ToString(rect, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Debug.Logs.Print(e);
            }
            finally
            {
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Printing requires Premium; otherwise the purchase prompt is shown from the clicked
        /// button.
        /// </summary>
        private void ButtonPrint_Click(object sender, RoutedEventArgs args)
        {
            if (Premium.IsActivated() || Premium.IsPurchased())
            {
                // The field's dialog, whose ticket holds the paper size chosen in ComboBoxPaper.
                printDialog.PageRangeSelection = PageRangeSelection.AllPages;
                printDialog.SelectedPagesEnabled = true;
                printDialog.UserPageRangeEnabled = true;
                // scroll to top before calling print dialog
                if (RichTextBoxContent.Parent is ScrollViewer scrollViewer)
                {
                    scrollViewer.ScrollToTop();
                }

                // If the dialog is cancelled, nothing is changed and the window stays open.
                if (printDialog.ShowDialog() == true)
                {
                    IDocumentPaginatorSource paginator = RichTextBoxContent.Document;

                    if (paginator != null)
                    {
                        // Fixing the column and page widths to the on-screen width, which
                        // ComboBoxPaper set to the printable width, makes the paginator break
                        // lines exactly as the preview does.
                        RichTextBoxContent.Document.ColumnWidth = RichTextBoxContent.ActualWidth;
                        RichTextBoxContent.Document.PageWidth = RichTextBoxContent.ActualWidth;
                        RichTextBoxContent.Document.MinPageWidth = RichTextBoxContent.ActualWidth;
                        RichTextBoxContent.Document.MaxPageWidth = RichTextBoxContent.ActualWidth;
                        RichTextBoxContent.Document.PagePadding = new Thickness(24, 24, 24, 24);

                        try
                        {
                            printDialog.PrintDocument(paginator.DocumentPaginator, "Print");
                        }
                        catch (Exception e)
                        {
                            Debug.Logs.Print(e);
                        }
                        finally
                        {
                            // The window closes after any print attempt, successful or logged as
                            // failed.
                            Close();
                        }
                    }
                }
            }
            else
            {
                Premium.Show(sender as DependencyObject);
            }
        }

        private void ButtonPremium_Click(object sender, RoutedEventArgs args)
        {
            PremiumWindow premiumWindow = new PremiumWindow()
            {
                Owner = Window.GetWindow(sender as DependencyObject)
            };

            // Placed on Loaded because the popup's size is needed to align it against the clicked
            // button.
            premiumWindow.Loaded += (eventSender, eventArgs) =>
            {
                WindowPlacementHelper.UpdateLocation(premiumWindow, sender as FrameworkElement,
                    AnchorLocation.RIGHT_TO_RIGHT_TOP_TO_BOTTOM);
            };
            premiumWindow.ShowDialog();
        }

        private void ButtonOptions_Click(object sender, RoutedEventArgs args)
        {
            this.PopupOptions.IsOpen = true;
        }

        /// <summary>
        /// Opens the modal folder chooser. Its management events are forwarded to this window's own
        /// events, and a chosen folder replaces the preview content.
        /// </summary>
        private void ButtonChoose_Click(object sender, RoutedEventArgs args)
        {
            ChooseFolderWindow chooseFolderWindow = new ChooseFolderWindow()
            {
                Title = Languages.Print,
                Owner = Window.GetWindow(sender as DependencyObject),
                SelectedFolderModel = this.folderModel
            };

            chooseFolderWindow.CreateCategory += (categoryModel) =>
            {
                try
                {
                    this.CreateCategory?.Invoke(categoryModel);
                }
                catch (Exception e)
                {
                    Debug.Logs.Print(e);
                }
            };

            chooseFolderWindow.EditCategory += (categoryModel) =>
            {
                try
                {
                    this.EditCategory?.Invoke(categoryModel);
                }
                catch (Exception e)
                {
                    Debug.Logs.Print(e);
                }
                finally
                {
                    // Raises a property change on the current folder so bindings show the edited
                    // category.
                    this.folderModel?.NotifyPropertyChanged();
                }
            };

            chooseFolderWindow.CreateFolder += (folderModel) =>
            {
                try
                {
                    this.CreateFolder?.Invoke(folderModel);
                }
                catch (Exception e)
                {
                    Debug.Logs.Print(e);
                }
            };

            chooseFolderWindow.RenameFolder += (folderModel) =>
            {
                try
                {
                    this.RenameFolder?.Invoke(folderModel);
                }
                catch (Exception e)
                {
                    Debug.Logs.Print(e);
                }
                finally
                {
                    // Here folderModel is the lambda parameter, which hides the field, so the
                    // renamed folder is the one that is notified.
                    folderModel?.NotifyPropertyChanged();
                }
            };

            chooseFolderWindow.ChooseFolder += (folderModel) =>
            {
                // An existing model gets the new entity in place, so anything bound to that model
                // instance sees the change without being rebound.
                if (FolderModel != null)
                {
                    FolderModel.FolderEntity = folderModel.FolderEntity;
                }
                else
                {
                    FolderModel = folderModel;
                }

                this.ProgressBarStatus.Visibility = Visibility.Visible;
                Task.Run(() => { return this.queryManager.List(folderModel.FolderEntity); }).ContinueWith((task) =>
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            this.ProgressBarStatus.Visibility = Visibility.Hidden;
                            // The old notes are cleared first because Load only appends.
                            this.RichTextBoxContent.Document.Blocks.Clear();
                            Load(task.Result, Settings.Default.PrintPreviewShowDate);
                        }));
                    }, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted |
                       TaskContinuationOptions.NotOnCanceled);
            };

            // Placement is deferred so the chooser is laid out before it is anchored to the
            // button.
            chooseFolderWindow.Loaded += delegate(object eventSender, RoutedEventArgs eventArgs)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    WindowPlacementHelper.UpdateLocation(chooseFolderWindow, sender as FrameworkElement,
                        AnchorLocation.LEFT_TO_LEFT_BOTTOM_TO_TOP);
                }));
            };
            chooseFolderWindow.ShowDialog();
        }

        /// <summary>
        /// Walks nested Sections recursively and changes only BlockUIContainers tagged
        /// "DateSeparator". Hidden keeps the separator's layout space, so the text does not reflow;
        /// opacity is set along with it.
        /// </summary>
        private void SetDateSeparatorVisibility(Block block, Visibility visibility)
        {
            if (block is Section section)
            {
                foreach (Block child in section.Blocks)
                {
                    this.SetDateSeparatorVisibility(child, visibility);
                }
            }
            else if (block is BlockUIContainer container && 
                     object.Equals("DateSeparator", container.Tag))
            {
                container.Child.Visibility = visibility;
                container.Child.Opacity = visibility == Visibility.Visible ? 1 : 0;
            }
        }

        /// <summary>
        /// Applies to separators already in the document; the choice is also stored for later
        /// loads.
        /// </summary>
        private void ToggleButtonDate_Checked(object sender, RoutedEventArgs args)
        {
            foreach (Block block in RichTextBoxContent.Document.Blocks)
            {
                this.SetDateSeparatorVisibility(block, Visibility.Visible);
            }

            Settings.Default.PrintPreviewShowDate = true;
        }

        private void ToggleButtonDate_Unchecked(object sender, RoutedEventArgs args)
        {
            foreach (Block block in RichTextBoxContent.Document.Blocks)
            {
                this.SetDateSeparatorVisibility(block, Visibility.Hidden);
            }

            Settings.Default.PrintPreviewShowDate = false;
        }

        private void ComboBoxPaper_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            var selectedItem = this.ComboBoxPaper.SelectedItem;

            if (selectedItem is PageMediaSizeName mediaSizeName)
            {
                // This branch runs only if an item is a PageMediaSizeName; the list is filled with
                // PaperKind values, which the next branch handles.
                this.printDialog.PrintTicket.PageMediaSize = new PageMediaSize(mediaSizeName);
                this.printDialog.PrintTicket.PageOrientation = PageOrientation.Portrait;
                // Width, MinWidth and MaxWidth are pinned to the printable width of the new
                // ticket, so the preview wraps text at the width of the paper.
                this.RichTextBoxContent.MaxWidth = this.RichTextBoxContent.Width =
                    this.printDialog.PrintableAreaWidth;
                this.RichTextBoxContent.MinWidth = this.RichTextBoxContent.Width;
                return;
            }

            if (selectedItem is PaperKind paperKind)
            {
                this.printDialog.PrintTicket.PageMediaSize = new PageMediaSize(paperKind.ToPageMediaSizeName());
                this.printDialog.PrintTicket.PageOrientation = PageOrientation.Portrait;
                this.RichTextBoxContent.MaxWidth = this.RichTextBoxContent.Width =
                    this.printDialog.PrintableAreaWidth;
                this.RichTextBoxContent.MinWidth = this.RichTextBoxContent.Width;
            }
        }

        private void ComboBoxFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (this.ComboBoxFontFamily.SelectedItem is FontFamily fontFamily)
            {
                this.RichTextBoxContent.FontFamily = fontFamily;
                // Stores the family's Source name, which the constructor uses to reselect it.
                Settings.Default.PrintPreviewFontFamily = this.RichTextBoxContent.FontFamily.Source;
            }
        }

        private void ComboBoxFontSize_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (this.ComboBoxFontSize.SelectedItem is ComboBoxItem comboBoxItem &&
                comboBoxItem.Content is string content)
            {
                try
                {
                    // Parses with the current culture. A value that will not parse is logged and
                    // leaves the size unchanged.
                    RichTextBoxContent.FontSize = double.Parse(content, NumberStyles.Float);
                    Settings.Default.PrintPreviewFontSize = RichTextBoxContent.FontSize;
                }
                catch (Exception e)
                {
                    Debug.Logs.Print(e);
                }
            }
        }

        private void ComboBoxTextAlignment_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (this.ComboBoxTextAlignment.SelectedItem is ComboBoxItem comboBoxItem &&
                comboBoxItem.Content is string content)
            {
                // Case-insensitive, so "center" selects TextAlignment.Center. The setting stores
                // the enum name, such as "Center".
                if (Enum.Parse(typeof(TextAlignment), content, true) is TextAlignment alignment)
                {
                    RichTextBoxContent.Document.TextAlignment = alignment;
                    Settings.Default.PrintPreviewTextAlignment = 
                        Convert.ToString(RichTextBoxContent.Document.TextAlignment, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// A NaN LineHeight means automatic, so it is first seeded with FontSize × LineSpacing.
        /// Each click adds one LineSpacing, capped below ten times the natural height. E.g. size 14
        /// and LineSpacing 1.2 give 16.8, then 18.0, and growth stops before 168.
        /// </summary>
        private void ButtonLineHeightIncrease_Click(object sender, RoutedEventArgs args)
        {
            if (this.RichTextBoxContent.Document.LineHeight.Equals(double.NaN))
            {
                this.RichTextBoxContent.Document.LineHeight =
                    this.RichTextBoxContent.FontSize * RichTextBoxContent.FontFamily.LineSpacing;
            }

            if (this.RichTextBoxContent.Document.LineHeight +
                this.RichTextBoxContent.FontFamily.LineSpacing <
                this.RichTextBoxContent.FontSize * this.RichTextBoxContent.FontFamily.LineSpacing * 10)
            {
                this.RichTextBoxContent.Document.LineHeight += 
                    this.RichTextBoxContent.FontFamily.LineSpacing;

                Settings.Default.PrintPreviewLineHeight = this.RichTextBoxContent.Document.LineHeight;
            }
        }

        /// <summary>
        /// Steps down by one LineSpacing but must stay strictly above the natural height. With size
        /// 14 and LineSpacing 1.2, going from 18.0 would give 16.8, which is not greater than 16.8,
        /// so the value stays 18.0.
        /// </summary>
        private void ButtonLineHeightDecrease_Click(object sender, RoutedEventArgs args)
        {
            if (this.RichTextBoxContent.Document.LineHeight.Equals(double.NaN))
            {
                this.RichTextBoxContent.Document.LineHeight =
                    this.RichTextBoxContent.FontSize * RichTextBoxContent.FontFamily.LineSpacing;
            }

            var lineHeight = this.RichTextBoxContent.Document.LineHeight - 
                             this.RichTextBoxContent.FontFamily.LineSpacing;

            if (lineHeight > this.RichTextBoxContent.FontSize * this.RichTextBoxContent.FontFamily.LineSpacing)
            {
                this.RichTextBoxContent.Document.LineHeight = lineHeight;
                Settings.Default.PrintPreviewLineHeight = this.RichTextBoxContent.Document.LineHeight;
            }
        }
    }
}
