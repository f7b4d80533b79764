/*
 * Lets the user write a new note in a rich text box, choose its folder and save it. The
 * constructor creates a note entity with a generated id, puts it in the folder the folder manager
 * gives for the last selected folder id, and binds its view model as the data context. Both paste
 * paths insert clipboard content as plain text. The move button opens a folder chooser and passes
 * its category and folder events on to this window's events. Saving stores the document in the
 * entity and closes the window, and the window's bounds are restored on load and stored on close.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;




using AlvoLio.Accessor;
using AlvoLio.Debug;
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Localization;
using AlvoLio.Manager;
using AlvoLio.Model;
using AlvoLio.Properties;
using AlvoLio.Common;
using AlvoLio.Export;

namespace AlvoLio.Windows
{
    public partial class CreateQuickNoteWindow : Window
    {
        /// <summary>
        /// The note being written, shared by the move and save handlers; calling
        /// NotifyPropertyChanged on it refreshes whatever is bound to it.
        /// </summary>
        private NoteViewModel selectedNoteModel;
       
        /// <summary>
        /// These four events are raised only when the folder chooser opened by the move button
        /// raises its matching event, and an exception from a subscriber is logged instead of
        /// reaching the chooser.
        /// </summary>
        public event CategoryEventHandler CreateCategory;
        public event CategoryEventHandler EditCategory;
        public event FolderEventHandler CreateFolder;
        public event FolderEventHandler RenameFolder;

        public CreateQuickNoteWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
            
            var folderManager = FolderManager.GetInstance();
            // EditedDevice is set here and set again on save, so the stored value is the machine
            // the note was saved on.
            var noteEntity = new NoteEntity(SerializableEntity.GenerateId()) { FolderId = folderManager.GetWithDefaultFolder(Settings.Default.LastSelectedFolderId).Id, EditedDevice = DeviceHelper.GetMachineName() };

            selectedNoteModel = NoteViewModel.Obtain(noteEntity);
            DataContext = selectedNoteModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
            var bounds = Settings.Default.EditorWindowBounds;

            // With no stored bounds, nothing is changed and the window opens where its XAML places
            // it.
            if(!String.IsNullOrWhiteSpace(bounds))
            {
                try
                {
                    var rect = Rect.Parse(bounds);

                    // Only the top-left corner is checked, and it must lie strictly inside the
                    // virtual screen; for example, a stored Left of 0 fails the check and the
                    // window is centered. Width and height are applied without any check.
                    if (rect.Left > 0 && rect.Left < SystemParameters.VirtualScreenWidth &&
                        rect.Top > 0 && rect.Top < SystemParameters.VirtualScreenHeight)
                    {
                        Left = rect.Left;
                        Top = rect.Top;
                        Width = rect.Width;
                        Height = rect.Height;
                    }
                    else
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch
                {
                    // Rect.Parse throws on a malformed string, which also leads to centering.
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs args)
        {
            var bounds = new Rect { Location = new Point(Left, Top), Size = new Size(Width, Height) };
            // Written with the invariant culture so that Rect.Parse in Window_Loaded can read the
            // same separators back under any regional setting.
            Settings.Default.EditorWindowBounds = Convert.ToString(bounds, CultureInfo.InvariantCulture);
        }

        private void RichTextBoxContent_Pasting(object sender, DataObjectPastingEventArgs args)
        {
            var dataObject = args.DataObject as DataObject;

            if (dataObject != null)
            {
                var text = dataObject.GetText();

                // Empty or whitespace-only text does not cancel the paste, so the rich text box's
                // own paste runs as usual.
                if (!String.IsNullOrWhiteSpace(text))
                {
                    // Cancelling the built-in paste drops any formatting in the clipboard, and the
                    // text alone then replaces the current selection.
                    args.CancelCommand();
                    MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(text));
                    TextRange selection = new TextRange(RichTextBoxContent.Selection.Start, RichTextBoxContent.Selection.End);
                    selection.Load(memoryStream, DataFormats.Text);
                }
            }
        }

        private void RichTextBoxContent_Copying(object sender, DataObjectCopyingEventArgs args)
        {

        }

        private void ButtonMove_Click(object sender, RoutedEventArgs args)
        {
            var folderManager = FolderManager.GetInstance();
            // The folder may be null, and then the chooser opens with nothing preselected.
            var folderEntity = folderManager.Get(selectedNoteModel.NoteEntity);

            var chooseFolderWindow = new ChooseFolderWindow
            {
                Title = Languages.Move,
                Owner = Window.GetWindow(sender as DependencyObject),
                SelectedFolderModel = folderEntity == null ? null : FolderViewModel.Obtain(folderEntity)
            };

            // Every forwarded handler catches and logs exceptions, so a failing subscriber cannot
            // break the chooser dialog.
            chooseFolderWindow.CreateCategory += (CategoryViewModel categoryModel) =>
            {
                try
                {
                    CreateCategory?.Invoke(categoryModel);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            };

            // The finally block refreshes the note even when the handler throws or nobody
            // subscribes, because the category shown for the note may have changed.
            chooseFolderWindow.EditCategory += (CategoryViewModel categoryModel) =>
            {
                try
                {
                    EditCategory?.Invoke(categoryModel);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
                finally
                {
                    // Refresh the note to the change of the category.
                    selectedNoteModel.NotifyPropertyChanged();
                }
            };

            chooseFolderWindow.CreateFolder += (FolderViewModel folderModel) =>
            {
                try
                {
                    CreateFolder?.Invoke(folderModel);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            };

            chooseFolderWindow.RenameFolder += (FolderViewModel folderModel) =>
            {
                try
                {
                    RenameFolder?.Invoke(folderModel);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
                finally
                {
                    // Refresh the note to the change of the folder.
                    selectedNoteModel.NotifyPropertyChanged();
                }
            };

            chooseFolderWindow.ChooseFolder += (FolderViewModel folderModel) =>
            {
                // This changes only the folder id in memory; the note is stored only when Save is
                // clicked.
                selectedNoteModel.NoteEntity.FolderId = folderModel.FolderEntity.Id;
                selectedNoteModel.NotifyPropertyChanged();
                // Remember the last selected folder for a new note.
                Settings.Default.LastSelectedFolderId = folderModel.FolderEntity.Id;
            };

            chooseFolderWindow.Loaded += (eventSender, eventArgs) =>
            {
                // Placement is queued on this window's dispatcher, so it runs after the chooser's
                // Loaded handling and anchors the chooser to the clicked button.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    WindowPlacementHelper.UpdateLocation(chooseFolderWindow, sender as FrameworkElement, AnchorLocation.LEFT_TO_LEFT_BOTTOM_TO_TOP);
                }));
            };

            // All handlers are attached before this call, which blocks until the chooser is
            // closed.
            chooseFolderWindow.ShowDialog();
        }

        private void ButtonPaste_Click(object sender, RoutedEventArgs args)
        {
            // Reads the clipboard directly; if it holds no non-blank text, nothing happens,
            // otherwise the text replaces the selection as in the Pasting handler.
            var text = Clipboard.GetText(TextDataFormat.Text);

            if (!String.IsNullOrWhiteSpace(text))
            {
                MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(text));
                TextRange selection = new TextRange(RichTextBoxContent.Selection.Start, RichTextBoxContent.Selection.End);
                selection.Load(memoryStream, DataFormats.Text);
            }
        }

        /// <summary>
        /// An empty document is not saved and the window stays open. Otherwise the whole document's
        /// XAML goes to Styles and its plain text to Text. A failure is logged and the window stays
        /// open with the typed note; it closes once the note is saved.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs args)
        {
            var flowDocument = RichTextBoxContent.Document;
            TextRange textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);

            if(!textRange.IsEmpty)
            {
                try
                {
                    var noteEntity = selectedNoteModel.NoteEntity;
                    var noteAccessor = new NoteAccessor();

                    noteEntity.EditedDevice = DeviceHelper.GetMachineName();
                    // XamlWriter serializes the whole FlowDocument, formatting included, while
                    // Text keeps the plain characters.
                    noteEntity.Styles = XamlWriter.Save(flowDocument);
                    noteEntity.Text = textRange.Text;
                    noteAccessor.Add(noteEntity);

                    // This is called only after the accessor has added the note.
                    TextBundleWrapper.Generate(noteEntity);

                    Close();
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            // Closing discards the unsaved note, but Window_Closed still stores the window bounds.
            Close();
        }
    }
}
