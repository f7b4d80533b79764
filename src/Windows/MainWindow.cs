/*
 * Base class for the main windows. Join wires the navigation panel's events, the routed note
 * commands, the search box, and the tray and synchronization callbacks, then opens the last
 * folder. Fill builds each preview by clearing the bound note collection and adding one view model
 * per note, taken from a QueryManager made fresh from the stored sort settings. Refresh lists
 * whichever preview is open again, using what previewType, folderModel and keywords remember, and
 * then refreshes the navigation. Commands run through Act, editor events and the quick-note window
 * all end in Refresh. The remaining public methods run file dialogs for import, export, backup and
 * restore.
 */
using AlvoLio.Backup;
using AlvoLio.Common;
using AlvoLio.Compress;
using AlvoLio.Controls;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Markup;
using AlvoLio.Migration;
using AlvoLio.Model;
using AlvoLio.Properties;
using AlvoLio.Service;
using AlvoLio.Storage;
using AlvoLio.Tray;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace AlvoLio.Windows
{
    /// <summary>
    /// What the three main windows share: the navigation's events, the notes preview, search, the
    /// note actions and the View menu. Each window's XAML adds only its layout, and names its
    /// parts NavigationPanel, TextBoxSearch, ListViewNotes and DockPanelToolbar.
    /// </summary>
    public class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every main window binds the same command objects to its own handlers in Join.
        /// The XAML raises them with the clicked note as the parameter, which Act and Open expect.
        /// </summary>
        public static readonly RoutedUICommand Pin = new RoutedUICommand();
        public static readonly RoutedUICommand Unpin = new RoutedUICommand();
        public static readonly RoutedUICommand Duplicate = new RoutedUICommand();
        public static readonly RoutedUICommand Copy = new RoutedUICommand();
        public static readonly RoutedUICommand Move = new RoutedUICommand();
        public static readonly RoutedUICommand Print = new RoutedUICommand();
        public static readonly RoutedUICommand Import = new RoutedUICommand();
        public static readonly RoutedUICommand Export = new RoutedUICommand();
        public static readonly RoutedUICommand MoveToTrash = new RoutedUICommand();
        public static readonly RoutedUICommand Delete = new RoutedUICommand();
        public static readonly RoutedUICommand SortBy = new RoutedUICommand();
        public static readonly RoutedUICommand OrderBy = new RoutedUICommand();
        public static readonly RoutedUICommand LayOut = new RoutedUICommand();
        public static readonly RoutedUICommand Open = new RoutedUICommand();
        public static readonly RoutedUICommand CreateNote = new RoutedUICommand();
        public static readonly RoutedUICommand CreateQuickNote = new RoutedUICommand();
        public static readonly RoutedUICommand Synchronize = new RoutedUICommand();
        public static readonly RoutedUICommand Themes = new RoutedUICommand();

        /// <summary>
        /// Never replaced, only cleared and refilled by Fill, so bindings to NoteModelCollection
        /// keep seeing the same instance.
        /// </summary>
        private readonly ObservableCollection<NoteViewModel> noteModelCollection = new ObservableCollection<NoteViewModel>();
        /// <summary>
        /// Lists in the order the View menu has stored.
        /// </summary>
        private QueryManager Query => new QueryManager { SortType = (SortType)Settings.Default.PreviewSortType, SortOrder = (SortOrder)Settings.Default.PreviewSortOrder };
        /// <summary>
        /// Starts as NONE, so a Refresh before any preview opens falls to the default branch and
        /// lists all notes.
        /// </summary>
        private PreviewType previewType = PreviewType.NONE;
        /// <summary>
        /// The folder opened last. It stays set when another preview opens, and ImportNotes still
        /// uses it as the target.
        /// </summary>
        private FolderViewModel folderModel;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<NoteViewModel> NoteModelCollection => noteModelCollection;

        public PreviewType PreviewType
        {
            get => previewType;
            set
            {
                previewType = value;
                OnPropertyChanged(nameof(PreviewType));
            }
        }

        /// <summary>
        /// These three read the settings live, so ChangeView only has to raise a change
        /// notification for them to rebind.
        /// </summary>
        public int SortType => Settings.Default.PreviewSortType;

        public int SortOrder => Settings.Default.PreviewSortOrder;

        public int LayoutStyle => Settings.Default.PreviewLayoutStyle;

        /// <summary>
        /// FindName only finds the part after InitializeComponent, so Join and everything after it
        /// depend on that order.
        /// </summary>
        private NavigationControl Navigation => (NavigationControl)FindName("NavigationPanel");

        /// <summary>
        /// The last search text, kept so that Refresh can run the same search again.
        /// </summary>
        private string keywords;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called by each window after InitializeComponent.
        /// </summary>
        protected void Join()
        {
            // The DataContext is the window itself, so the XAML binds directly to
            // NoteModelCollection, PreviewType and the sort and layout properties.
            WindowHelper.ApplyStyle(this);
            DataContext = this;

            Navigation.OpenToday += (sender, args) => Fill(PreviewType.TODAY, Query.ListToday());
            Navigation.OpenAttachments += (sender, args) => Fill(PreviewType.ATTACHMENTS, Query.ListWithAttachments());
            Navigation.OpenTrash += (sender, args) => Fill(PreviewType.TRASH, Query.ListTrashed());
            // Emptying the trash, deleting a category or deleting a folder can remove listed
            // notes, so these rebuild the preview. Creating or editing only changes the tree, so
            // those refresh the navigation alone.
            Navigation.EmptyTrash += (sender, args) => Refresh();
            Navigation.OpenNotes += (sender, args) => Fill(PreviewType.NOTES, Query.List());
            Navigation.OpenSettings += (sender, args) => new SettingsWindow { Owner = this }.ShowDialog();
            Navigation.OpenFolder += OpenFolder;
            Navigation.CreateCategory += categoryModel => Navigation.Refresh();
            Navigation.EditCategory += categoryModel => Navigation.Refresh();
            Navigation.DeleteCategory += categoryModel => Refresh();
            Navigation.CreateFolder += folderModel => Navigation.Refresh();
            Navigation.RenameFolder += folderModel => Navigation.Refresh();
            // Moving a folder changes the tree's shape, so the navigation reloads instead of
            // refreshing.
            Navigation.MoveFolder += folderModel => Navigation.Reload();
            Navigation.DeleteFolder += folderModel => Refresh();

            // Each note command goes through Act, which ignores a call whose parameter is not a
            // NoteViewModel, logs a failure, and refreshes afterwards.
            CommandBindings.Add(new CommandBinding(Pin, (sender, args) => Act(args, note => NoteManager.GetInstance().Pin(note.NoteEntity))));
            CommandBindings.Add(new CommandBinding(Unpin, (sender, args) => Act(args, note => NoteManager.GetInstance().Unpin(note.NoteEntity))));
            CommandBindings.Add(new CommandBinding(Duplicate, (sender, args) => Act(args, note => NoteManager.GetInstance().Duplicate(note.NoteEntity))));
            // A note with null text puts an empty string on the clipboard.
            CommandBindings.Add(new CommandBinding(Copy, (sender, args) => Act(args, note => Clipboard.SetText(note.NoteEntity.Text ?? string.Empty))));
            CommandBindings.Add(new CommandBinding(Move, (sender, args) => Act(args, MoveNote)));
            CommandBindings.Add(new CommandBinding(Print, (sender, args) => Act(args, note => new PrintPreviewWindow(note) { Owner = this }.ShowDialog())));
            CommandBindings.Add(new CommandBinding(Import, (sender, args) => Act(args, note => ImportNotes())));
            CommandBindings.Add(new CommandBinding(Export, (sender, args) => Act(args, ExportNote)));
            CommandBindings.Add(new CommandBinding(MoveToTrash, (sender, args) => Act(args, note => NoteManager.GetInstance().Trash(note.NoteEntity))));
            CommandBindings.Add(new CommandBinding(Delete, (sender, args) => Act(args, note => NoteManager.GetInstance().Delete(note.NoteEntity))));
            // Open takes its parameter with an as-cast, so a non-note parameter becomes null and
            // OpenNote returns without doing anything.
            CommandBindings.Add(new CommandBinding(Open, (sender, args) => OpenNote(args.Parameter as NoteViewModel)));
            // The parameter may arrive as a string from XAML; Convert.ToInt32 turns a value such
            // as "1" into 1 before it is stored.
            CommandBindings.Add(new CommandBinding(SortBy, (sender, args) => ChangeView(() => Settings.Default.PreviewSortType = Convert.ToInt32(args.Parameter))));
            // The order flips between 0 and 1: 0 becomes 1 - 0 = 1, and 1 becomes 1 - 1 = 0.
            CommandBindings.Add(new CommandBinding(OrderBy, (sender, args) => ChangeView(() => Settings.Default.PreviewSortOrder = 1 - Settings.Default.PreviewSortOrder)));
            CommandBindings.Add(new CommandBinding(LayOut, (sender, args) => ChangeView(() => Settings.Default.PreviewLayoutStyle = Convert.ToInt32(args.Parameter))));
            CommandBindings.Add(new CommandBinding(CreateNote, (sender, args) => TrayHelper.GetInstance().CreateNoteWithText(string.Empty)));
            CommandBindings.Add(new CommandBinding(CreateQuickNote, (sender, args) => ShowQuickNoteWindow()));
            CommandBindings.Add(new CommandBinding(Synchronize, (sender, args) => new SynchronizationWindow { Owner = this }.ShowDialog()));
            CommandBindings.Add(new CommandBinding(Themes, (sender, args) => new SetThemesWindow { Owner = this }.ShowDialog()));

            // The search box comes from the shared toolbar, outside this window's names.
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((sender, args) =>
            {
                // The handler sits on the window and sees text changes bubbling up from every text
                // box, so the name check keeps edits in other boxes from starting a search.
                if (args.OriginalSource is TextBox textBox && textBox.Name == "TextBoxSearch")
                    SearchNotes(textBox.Text);
            }));
            // A quick note made from the tray lands in the open list.
            TrayHelper.GetInstance().ResetHandler(noteModel =>
            {
                // Refresh runs first so that the new note's list is current before its editor
                // opens.
                Refresh();
                OpenNote(noteModel);
            });
            // As in NavigationControl, never removed; completion comes from the service's thread.
            SynchronizationService.GetService().SynchronizationCompleted += d =>
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(Refresh));

            // Starts on the folder FolderManager returns for the stored last-opened folder id.
            OpenFolder(FolderViewModel.Obtain(FolderManager.GetInstance().GetWithDefaultFolder(Settings.Default.LastOpenedFolderId)));
        }

        private void OpenFolder(FolderViewModel folderModel)
        {
            this.folderModel = folderModel;
            // Remembers the folder before listing it so that Refresh and ImportNotes can return to
            // it. The pinned-aware query is used for folders only.
            Fill(PreviewType.FOLDER, Query.ListWithPinned(folderModel.FolderEntity));
        }

        private void Fill(PreviewType type, List<NoteEntity> list)
        {
            // Set first so that change notification updates the XAML bindings before the
            // collection refills.
            PreviewType = type;
            // Clearing and refilling the same collection means each note added raises its own
            // collection change.
            noteModelCollection.Clear();
            // The timeline layouts show each note's date.
            Visibility metadataVisibility = LayoutManager.GetLayoutStyle() == ItemLayoutStyle.LIST ? Visibility.Collapsed : Visibility.Visible;
            foreach (NoteEntity noteEntity in list)
            {
                NoteViewModel noteModel = NoteViewModel.Obtain(noteEntity);
                noteModel.MetadataVisibility = metadataVisibility;
                noteModelCollection.Add(noteModel);
            }
        }

        /// <summary>
        /// Lists the open preview again, and the counts.
        /// </summary>
        public void Refresh()
        {
            switch (previewType)
            {
                case PreviewType.TODAY:
                    Fill(previewType, Query.ListToday());
                    break;
                case PreviewType.ATTACHMENTS:
                    Fill(previewType, Query.ListWithAttachments());
                    break;
                case PreviewType.TRASH:
                    Fill(previewType, Query.ListTrashed());
                    break;
                // The guard applies only while a folder is open. If that folder has since been
                // deleted, the case fails and the default branch lists all notes instead.
                case PreviewType.FOLDER when folderModel != null && FolderManager.GetInstance().Contains(folderModel.FolderEntity.Id):
                    OpenFolder(folderModel);
                    break;
                case PreviewType.SEARCH:
                    SearchNotes(keywords);
                    break;
                default:
                    Fill(PreviewType.NOTES, Query.List());
                    break;
            }
            // The navigation is refreshed on every Refresh because actions that change notes can
            // also change its counts.
            Navigation.Refresh();
        }

        private void SearchNotes(string keywords)
        {
            // The text is stored even when empty, so a later Refresh in SEARCH mode runs the same
            // keywords again.
            this.keywords = keywords;
            // Empty or whitespace-only text ends a search. It goes back to all notes only when a
            // search is showing; any other preview is left as it is.
            if (string.IsNullOrWhiteSpace(keywords))
            {
                if (previewType == PreviewType.SEARCH)
                {
                    Fill(PreviewType.NOTES, Query.List());
                }
                return;
            }

            Fill(PreviewType.SEARCH, Query.Query(keywords));
            // Every listed result gets the keywords after Fill has created the view models, since
            // Fill itself does not set them.
            foreach (NoteViewModel noteModel in noteModelCollection)
            {
                noteModel.Keywords = keywords;
            }
        }

        /// <summary>
        /// Acts only on a note parameter. Refresh runs whether the action succeeded or threw,
        /// because a failed action may have changed some state before failing.
        /// </summary>
        private void Act(ExecutedRoutedEventArgs args, Action<NoteViewModel> action)
        {
            if (args.Parameter is NoteViewModel noteModel)
            {
                try
                {
                    action(noteModel);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
                Refresh();
            }
        }

        private void ChangeView(Action change)
        {
            // The change is saved before the views read it. The empty property name signals that
            // all properties changed, so SortType, SortOrder and LayoutStyle rebind, and Refresh
            // lists again with a Query built from the new values.
            change();
            Settings.Default.Save();
            OnPropertyChanged(string.Empty);
            Refresh();
        }

        private void MoveNote(NoteViewModel noteModel)
        {
            // The dialog opens with the note's current folder selected, as FolderManager resolves
            // it from the note's folder id.
            ChooseFolderWindow window = new ChooseFolderWindow
            {
                Owner = this,
                SelectedFolderModel = FolderViewModel.Obtain(FolderManager.GetInstance().GetWithDefaultFolder(noteModel.NoteEntity.FolderId))
            };
            // The dialog's category and folder edits update the navigation item by item. Refresh
            // runs through Act once ShowDialog returns.
            window.CreateCategory += categoryModel => Navigation.AddCategory(categoryModel);
            window.EditCategory += categoryModel => Navigation.UpdateCategory(categoryModel);
            window.CreateFolder += folderModel => Navigation.AddFolder(folderModel);
            window.RenameFolder += folderModel => Navigation.UpdateFolder(folderModel);
            // Moving a trashed note out of the trash restores it.
            window.ChooseFolder += folderModel => NoteManager.GetInstance().Move(noteModel.NoteEntity, folderModel.FolderEntity);
            // Modal, so Act's Refresh only runs after the dialog closes and any move has happened.
            window.ShowDialog();
        }

        /// <summary>
        /// Opens the note in the editor, whose action bar follows the toolbar's height.
        /// </summary>
        public void OpenNote(NoteViewModel noteModel)
        {
            // Open's as-cast can pass null here.
            if (noteModel == null)
                return;

            // The editor is modeless, so several editors can be open at once. Each one refreshes
            // this window on every note event it raises.
            EditorWindow window = new EditorWindow(noteModel, (DependencyObject)FindName("DockPanelToolbar"));
            window.EditNote += model => Refresh();
            window.MoveNote += model => Refresh();
            window.TrashNote += model => Refresh();
            window.DeleteNote += model => Refresh();
            window.CloseNote += model => Refresh();
            window.CreateCategory += categoryModel => Navigation.AddCategory(categoryModel);
            window.EditCategory += categoryModel => Navigation.UpdateCategory(categoryModel);
            window.CreateFolder += folderModel => Navigation.AddFolder(folderModel);
            window.RenameFolder += folderModel => Navigation.UpdateFolder(folderModel);
            window.Show();
        }

        private void ShowQuickNoteWindow()
        {
            CreateQuickNoteWindow window = new CreateQuickNoteWindow { Owner = this };
            // Refreshes when the quick-note window closes, so a note it saved shows up in the
            // list.
            window.Closed += (sender, args) => Refresh();
            window.Show();
        }

        /// <summary>
        /// Returns null when the dialog is cancelled. ShowDialog returns bool?, so comparing with
        /// true also rejects a null result.
        /// </summary>
        private static string AskDestination(string name, string filter)
        {
            SaveFileDialog dialog = new SaveFileDialog { FileName = name, Filter = filter };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private void ImportNotes()
        {
            // Several files can be chosen; each is imported on its own, in the order the dialog
            // returns them.
            OpenFileDialog dialog = new OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog() != true)
                return;

            // Imports go into the last opened folder, or into the default folder when no folder
            // has been opened yet.
            FolderEntity folderEntity = folderModel?.FolderEntity ?? FolderManager.GetInstance().GetDefaultFolder();
            foreach (string path in dialog.FileNames)
            {
                // Files with the text pack extension, matched in any letter case, go through the
                // pack importer; every other file is imported as a single file.
                if (Extensions.TEXT_PACK.Equals(Path.GetExtension(path), StringComparison.OrdinalIgnoreCase))
                    NoteImporter.ImportTextPack(folderEntity, path);
                else
                    NoteImporter.ImportFile(folderEntity, path);
            }
        }

        /// <summary>
        /// Saves the note as Markdown, HTML, XPS or JPEG, by the type chosen in the dialog.
        /// </summary>
        private void ExportNote(NoteViewModel noteModel)
        {
            // The suggested file name is the note's Identifier.
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = noteModel.NoteEntity.Identifier,
                Filter = "Markdown|*.md|HTML|*.html|XPS|*.xps|JPEG|*.jpeg"
            };
            // Returns without writing anything when the dialog is cancelled.
            if (dialog.ShowDialog() != true)
                return;

            // The box has a fixed width. Measuring it against unbounded height gives the height
            // the whole document needs, so all of the text is included in the export.
            RichTextBox textBox = new RichTextBox { Width = 816, Document = LoadDocument(noteModel.NoteEntity) };
            textBox.Measure(new Size(textBox.Width, double.PositiveInfinity));
            textBox.Height = textBox.DesiredSize.Height;
            // FilterIndex counts from 1 in filter order: 1 is Markdown, 2 HTML, 3 XPS, and
            // anything else, which here is 4, JPEG.
            switch (dialog.FilterIndex)
            {
                case 1:
                    XpsDocumentHelper.SaveAsMarkdown(noteModel.NoteEntity, textBox, dialog.FileName);
                    break;
                case 2:
                    XpsDocumentHelper.SaveAsHtml(noteModel.NoteEntity, textBox, dialog.FileName);
                    break;
                case 3:
                    XpsDocumentHelper.Save(textBox, dialog.FileName, PageMediaSizeName.ISOA4);
                    break;
                default:
                    XpsDocumentHelper.SaveAsJpeg(textBox, dialog.FileName);
                    break;
            }
        }

        /// <summary>
        /// The note's saved document, or the one its Markdown text makes.
        /// </summary>
        private static FlowDocument LoadDocument(NoteEntity noteEntity)
        {
            // A document that ReadStyles returns is used as it is. A null result means the note's
            // Markdown text is parsed into a new document with tags enabled.
            FlowDocument document = MarkdownParser.ReadStyles(noteEntity);
            if (document != null)
                return document;

            FlowDocument flowDocument = new FlowDocument();
            new MarkdownParser { TagEnabled = true }.Transform(flowDocument, noteEntity);
            return flowDocument;
        }

        public void ExportAttachments()
        {
            // Each export below does nothing when its save dialog is cancelled.
            string destination = AskDestination(Localization.Languages.Attachments, "ZIP|*.zip");
            if (destination != null)
                AttachmentHelper.ExportAttachments(destination);
        }

        public void ExportNotes()
        {
            // Exporting all notes writes the same backup that BackupNotes writes; only the
            // suggested file name differs.
            string destination = AskDestination(Localization.Languages.Notes, "Text Pack|*.textpack");
            if (destination != null)
                BackupAgent.Backup(destination);
        }

        public void ExportNotes(FolderEntity folderEntity)
        {
            // The suggested name is the folder's name, and only that folder is exported.
            string destination = AskDestination(folderEntity.Name, "Text Pack|*.textpack");
            if (destination != null)
                BackupAgent.Export(folderEntity, destination);
        }

        public void BackupNotes()
        {
            // The suggested name is today's date as year-month-day.
            string destination = AskDestination(DateTime.Now.ToString("yyyy-MM-dd"), "Text Pack|*.textpack");
            if (destination != null)
                BackupAgent.Backup(destination);
        }

        public void RestoreBackup()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "Text Pack|*.textpack" };
            if (dialog.ShowDialog() == true)
            {
                // After the restore, FolderManager is reset before the navigation reloads so the
                // tree reads the restored folders. Refresh runs last so the folder guard checks
                // against them too.
                NoteImporter.Restore(dialog.FileName);
                FolderManager.GetInstance().Reset();
                Navigation.Reload();
                Refresh();
            }
        }

        public void ExportWorkspace()
        {
            // The whole workspace directory is zipped to the chosen file.
            string destination = AskDestination(DirectoryHelper.NameWorkspace, "ZIP|*.zip");
            if (destination != null)
                new ShapeZip().Zip(DirectoryHelper.GetWorkspace(), destination);
        }
    }
}
