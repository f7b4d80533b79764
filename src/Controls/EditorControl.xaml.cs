/*
 * Shows one note in RichTextBoxContent and writes it back to that note. OpenNote saves the note
 * shown so far, then LoadDocument fills the editor with loading set, so the change events of the
 * load mark nothing. Every later edit, typed or made by a menu item, calls MarkModified, which
 * sets modified and restarts a one-second timer whose tick calls SaveNote. SaveNote writes only
 * when modified is set. Action-bar buttons save before they move, trash, delete or close the note.
 * The block toggles tell formats apart by the string in each paragraph's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Win32;
using AlvoLio.Common;
using AlvoLio.Debug;
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Export;
using AlvoLio.Helper;
using AlvoLio.Localization;
using AlvoLio.Manager;
using AlvoLio.Markup;
using AlvoLio.Model;
using AlvoLio.Windows;

namespace AlvoLio.Controls
{
    /// <summary>
    /// Edits one note in a RichTextBox. Edits are saved a second after the last change, when
    /// another note is opened and when the control unloads.
    /// </summary>
    public partial class EditorControl : UserControl
    {
        /// <summary>
        /// The picker in MenuItemInsertSymbols_Click lays these 32 symbols out 8 per row, so they
        /// fill 4 rows; a symbol added here makes a fifth row once the count passes 32.
        /// </summary>
        private static readonly string[] Symbols = { "©", "®", "™", "°", "±", "×", "÷", "≈", "≠", "≤", "≥", "∞", "√", "π", "µ", "§", "¶", "•", "…", "—", "←", "↑", "→", "↓", "↔", "✓", "✗", "★", "€", "£", "¥", "¢" };

        /// <summary>
        /// The category and folder events only relay the same events of the Move dialog. The note
        /// events are raised after their action is done.
        /// </summary>
        public event CategoryEventHandler CreateCategory;
        public event CategoryEventHandler EditCategory;
        public event FolderEventHandler CreateFolder;
        public event FolderEventHandler RenameFolder;
        public event NoteEventHandler EditNote;
        public event NoteEventHandler MoveNote;
        public event NoteEventHandler CloseNote;
        public event NoteEventHandler TrashNote;
        public event NoteEventHandler DeleteNote;

        /// <summary>
        /// This one parser builds the header, quote, code, attachment and rule blocks for the menu
        /// items, and turns Markdown into a document when a note has no readable Styles.
        /// </summary>
        private readonly MarkdownParser parser = new MarkdownParser() { TagEnabled = true };
        /// <summary>
        /// This timer delays the save: MarkModified restarts it, so a note is saved one second
        /// after its last change, not on each keystroke.
        /// </summary>
        private readonly DispatcherTimer saveTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// This field is null until the first OpenNote, so handlers that act on the note check it
        /// first. SaveNote also returns early when it is null.
        /// </summary>
        private NoteViewModel noteModel;
        /// <summary>
        /// This flag is true only inside LoadDocument. Replacing the document raises TextChanged,
        /// and this flag keeps that from counting as a user edit.
        /// </summary>
        private bool loading;
        /// <summary>
        /// MarkModified sets this flag. LoadDocument clears it, and SaveNote clears it before
        /// writing. SaveNote writes nothing while it is false.
        /// </summary>
        private bool modified;

        public EditorControl()
        {
            InitializeComponent();

            // SaveNote stops the timer first, so each tick saves at most once and no further tick
            // follows until the next edit.
            saveTimer.Tick += (sender, args) => SaveNote();
        }

        /// <summary>
        /// Saves the note open so far, then shows this one: its Styles, or when they are empty or
        /// unreadable, the document its Markdown text makes.
        /// </summary>
        public void OpenNote(NoteViewModel noteViewModel)
        {
            // This must run before noteModel is reassigned: the editor still holds the old note's
            // document, and saving after the swap would write that content into the new note.
            SaveNote();
            noteModel = noteViewModel;
            DataContext = noteViewModel;
            // LoadDocument clears modified, so a note that is only opened is not written back or
            // given a new modification date.
            LoadDocument();
        }

        /// <summary>
        /// Opens a text or Markdown file: with append its text goes in at the caret, otherwise it
        /// takes the place of the note's content, read as Markdown.
        /// </summary>
        public void OpenText(bool append)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = Languages.TextFiles + "|*.txt;*.md;*.markdown|" + Languages.AllFiles + "|*.*"
            };

            // No dialog appears when no note is open.
            if (noteModel != null && dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                string text = TextGenerator.GetWithCharsetDetector(dialog.FileName);

                if (append)
                {
                    InsertText(text);
                }
                else
                {
                    // Emptying Styles makes ReadStyles in LoadDocument find nothing, so the
                    // document is rebuilt from this Markdown text.
                    noteModel.NoteEntity.Text = text;
                    noteModel.NoteEntity.Styles = string.Empty;
                    LoadDocument();
                }
                // This call is needed after the replace, because LoadDocument cleared modified;
                // without it the new content would not be saved until the next edit.
                MarkModified();
            }
        }

        private void LoadDocument()
        {
            NoteEntity noteEntity = noteModel.NoteEntity;

            // The try/finally clears loading even when reading the styles or parsing throws;
            // otherwise every later edit would be ignored.
            loading = true;
            try
            {
                FlowDocument document = MarkdownParser.ReadStyles(noteEntity);
                if (document == null)
                {
                    // Set first, so the headers grow from the font size the editor shows.
                    RichTextBoxContent.Document = new FlowDocument();
                    parser.Transform(RichTextBoxContent.Document, noteEntity);
                }
                else
                {
                    RichTextBoxContent.Document = document;
                }
            }
            finally
            {
                loading = false;
                // The shown document now matches the entity, so nothing is pending.
                modified = false;
            }
        }

        /// <summary>
        /// Stopping before starting restarts the full interval. For example, with edits at 0.0 s,
        /// 0.6 s and 1.2 s the save runs about 2.2 s after the first edit, once.
        /// </summary>
        private void MarkModified()
        {
            modified = true;
            saveTimer.Stop();
            saveTimer.Start();
        }

        /// <summary>
        /// Saves as CreateQuickNoteWindow saves a note (the document's XAML as Styles, its plain
        /// text as Text), with a new modification date, and raises EditNote.
        /// </summary>
        private void SaveNote()
        {
            // The timer is stopped even when nothing is saved, so a save forced by a button is not
            // followed by a second one from the pending tick.
            saveTimer.Stop();

            if (noteModel != null && modified)
            {
                // This flag is cleared before the write. If the write throws, the failure is
                // logged, and nothing is written again until the next edit marks the note.
                modified = false;
                try
                {
                    FlowDocument flowDocument = RichTextBoxContent.Document;
                    NoteEntity noteEntity = noteModel.NoteEntity;
                    // This range spans the whole document, so Text receives the plain text of
                    // every block, while Styles keeps the formatting.
                    TextRange textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);

                    noteEntity.EditedDevice = DeviceHelper.GetMachineName();
                    noteEntity.Styles = XamlWriter.Save(flowDocument);
                    noteEntity.Text = textRange.Text;
                    // The modification date is stored in Unix milliseconds.
                    noteEntity.ModificationDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    NoteManager.GetInstance().Update(noteEntity);
                    TextBundleWrapper.Generate(noteEntity);

                    noteModel.NotifyPropertyChanged();
                    // EditNote is raised here directly, not through Raise. A subscriber that
                    // throws still lands in the catch below and is only logged.
                    EditNote?.Invoke(noteModel);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }
        }

        /// <summary>
        /// A failing subscriber is only logged.
        /// </summary>
        private static void Raise(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// This handler covers edits made less than a second before the control goes away, before
        /// the timer could fire.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs args)
        {
            SaveNote();
        }

        private void RichTextBoxContent_TextChanged(object sender, TextChangedEventArgs args)
        {
            // The loading guard matters here because replacing the document in LoadDocument raises
            // this event.
            if (!loading)
            {
                MarkModified();
            }
        }

        /// <summary>
        /// Ticking a check list box changes no text, so it is caught here.
        /// </summary>
        private void RichTextBoxContent_CheckedChanged(object sender, RoutedEventArgs args)
        {
            if (!loading)
            {
                MarkModified();
            }
        }

        #region Action Bar

        private void ButtonMove_Click(object sender, RoutedEventArgs args)
        {
            if (noteModel == null)
            {
                return;
            }
            // Saving first makes the moved entity carry the latest text.
            SaveNote();

            // The note's current folder, when there is one, is preselected in the dialog; when it
            // is null, the dialog opens with no folder selected.
            FolderEntity folderEntity = FolderManager.GetInstance().Get(noteModel.NoteEntity);
            ChooseFolderWindow window = new ChooseFolderWindow
            {
                Title = Languages.Move,
                Owner = Window.GetWindow(this),
                SelectedFolderModel = folderEntity == null ? null : FolderViewModel.Obtain(folderEntity)
            };

            // These four lines relay the dialog's events out through this control's events, so a
            // failing subscriber is logged and leaves the dialog open.
            window.CreateCategory += categoryModel => Raise(() => CreateCategory?.Invoke(categoryModel));
            window.EditCategory += categoryModel => Raise(() => EditCategory?.Invoke(categoryModel));
            window.CreateFolder += folderModel => Raise(() => CreateFolder?.Invoke(folderModel));
            window.RenameFolder += folderModel => Raise(() => RenameFolder?.Invoke(folderModel));
            // This handler moves the note into the chosen folder, passes the entity to
            // TextBundleWrapper.Generate, refreshes the model's bindings and then raises MoveNote.
            // It reads the noteModel field when the event fires; the modal dialog keeps OpenNote
            // from changing it in the meantime.
            window.ChooseFolder += folderModel =>
            {
                NoteManager.GetInstance().Move(noteModel.NoteEntity, folderModel.FolderEntity);
                TextBundleWrapper.Generate(noteModel.NoteEntity);
                noteModel.NotifyPropertyChanged();
                Raise(() => MoveNote?.Invoke(noteModel));
            };

            window.ShowDialog();
        }

        private void ButtonTrash_Click(object sender, RoutedEventArgs args)
        {
            if (noteModel != null)
            {
                SaveNote();
                NoteManager.GetInstance().Trash(noteModel.NoteEntity);
                noteModel.NotifyPropertyChanged();
                Raise(() => TrashNote?.Invoke(noteModel));
            }
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs args)
        {
            if (noteModel == null)
            {
                return;
            }
            // The confirm dialog comes first, so a cancel neither saves nor deletes.
            ConfirmWindow window = new ConfirmWindow
            {
                Owner = Window.GetWindow(this),
                Message = Languages.AreYouSureYouWantToDelete
            };

            if (window.ShowDialog() == true)
            {
                // Pending edits are saved before Delete, so the entity handed to Delete matches
                // the editor.
                SaveNote();
                NoteManager.GetInstance().Delete(noteModel.NoteEntity);
                noteModel.NotifyPropertyChanged();
                Raise(() => DeleteNote?.Invoke(noteModel));
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs args)
        {
            SaveNote();
            // CloseNote is raised even when no note was opened, with a null argument.
            Raise(() => CloseNote?.Invoke(noteModel));
        }

        private void ButtonQuickResponseCode_Click(object sender, RoutedEventArgs args)
        {
            if (noteModel != null)
            {
                // This save comes first so Text holds the latest plain text for the code window.
                SaveNote();
                QuickResponseCodeWindow window = new QuickResponseCodeWindow
                {
                    Owner = Window.GetWindow(this),
                    Text = noteModel.NoteEntity.Text
                };
                window.ShowDialog();
            }
        }

        #endregion

        #region Editing

        private void InsertText(string text)
        {
            TextSelection selection = RichTextBoxContent.Selection;

            // Setting Text replaces the selection; an empty selection simply inserts at the caret.
            selection.Text = text;
            // Collapsing the selection to its end puts the caret after the inserted text, so
            // typing continues after it and does not overwrite it.
            selection.Select(selection.End, selection.End);
        }

        /// <summary>
        /// Puts the blocks after the caret's paragraph, in order, and keeps a paragraph after them
        /// to write on.
        /// </summary>
        private void InsertBlocks(IEnumerable<Block> blocks)
        {
            // When the caret is not in a paragraph, this is null, and the blocks go to the end of
            // the document.
            Block previous = RichTextBoxContent.CaretPosition.Paragraph;

            foreach (Block block in blocks)
            {
                if (previous == null)
                {
                    RichTextBoxContent.Document.Blocks.Add(block);
                }
                else
                {
                    // Each block goes after the one placed before it, so their order is kept:
                    // blocks A and B after paragraph P give P, A, B. They stay in P's own
                    // collection, for example inside the same list item.
                    previous.SiblingBlocks.InsertAfter(previous, block);
                }
                previous = block;
            }
            // When the last inserted block ends its collection, an empty paragraph follows it, so
            // the caret can move below a rule or attachment.
            if (previous != null && previous.NextBlock == null)
            {
                previous.SiblingBlocks.Add(new Paragraph());
            }
            // The note is marked modified even for an empty sequence.
            MarkModified();
        }

        /// <summary>
        /// The paragraphs from the selection's start to its end, or the caret's one.
        /// </summary>
        private List<Paragraph> GetSelectedParagraphs()
        {
            List<Paragraph> list = new List<Paragraph>();
            // For an empty selection, start and end share one paragraph, so the list holds just
            // the caret's paragraph.
            Paragraph last = RichTextBoxContent.Selection.End.Paragraph;

            // The walk follows NextBlock among the start paragraph's siblings and skips blocks
            // that are not paragraphs, such as lists. When the end paragraph is not among those
            // siblings, the walk runs to the last sibling. A null start paragraph gives an empty
            // list.
            for (Block block = RichTextBoxContent.Selection.Start.Paragraph; block != null; block = block.NextBlock)
            {
                if (block is Paragraph paragraph)
                {
                    list.Add(paragraph);
                }
                if (block == last)
                {
                    break;
                }
            }
            return list;
        }

        /// <summary>
        /// Paragraphs that already have the style go back to plain text; the others take it.
        /// </summary>
        private void ToggleBlock(string tag, Action<Paragraph> apply)
        {
            foreach (Paragraph paragraph in GetSelectedParagraphs())
            {
                // Tag is an object; a null or different tag makes this false, so the paragraph
                // takes the style.
                bool applied = tag.Equals(paragraph.Tag);

                // Each paragraph is first cleared of any header, quote or code look, so applying
                // one style replaces another rather than stacking. For example, toggling Header1
                // over a Header1 paragraph and a quote paragraph leaves the first plain and makes
                // the second a header.
                MarkdownParser.ClearBlockStyle(paragraph);
                if (!applied)
                {
                    apply(paragraph);
                }
            }
            MarkModified();
        }

        private void ToggleList(RoutedCommand command, string tag)
        {
            // The built-in list command does the list work; the tag set next records which kind of
            // list it made.
            command.Execute(null, RichTextBoxContent);
            // When the command removed the list, the start paragraph is no longer in a ListItem,
            // and no tag is set.
            if (RichTextBoxContent.Selection.Start.Paragraph?.Parent is ListItem listItem)
            {
                listItem.List.Tag = tag;
            }
            MarkModified();
        }

        /// <summary>
        /// Wraps the selection in a Span of the format, as MarkdownBuilder reads emphasis and code.
        /// </summary>
        private void WrapSelection(Action<Span> apply)
        {
            TextSelection selection = RichTextBoxContent.Selection;

            // An empty selection leaves the text unchanged and does not mark the note.
            if (!selection.IsEmpty)
            {
                // Building a Span over the range moves the selected content into it, and the
                // action then formats the whole span.
                apply(new Span(selection.Start, selection.End));
                MarkModified();
            }
        }

        private static Hyperlink FindHyperlink(TextPointer position)
        {
            // The walk climbs only through text elements, from the innermost one at the position
            // outward, and stops at the first parent that is not one.
            for (DependencyObject element = position.Parent; element is TextElement textElement; element = textElement.Parent)
            {
                if (element is Hyperlink hyperlink)
                {
                    return hyperlink;
                }
            }
            return null;
        }

        private static void SetLink(Hyperlink hyperlink, string url)
        {
            // Tag always keeps the text as typed. NavigateUri changes only when the text parses as
            // an absolute URI; a relative text such as docs/a.md leaves NavigateUri as it was.
            hyperlink.Tag = url;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                hyperlink.NavigateUri = uri;
            }
        }

        #endregion

        #region Menu Handling

        private void MenuItemInsertDateTime_Click(object sender, RoutedEventArgs args)
        {
            // Each of these four handlers inserts the current local time, formatted by a
            // DateStyles pattern, at the caret.
            InsertText(DateTime.Now.ToString(DateStyles.PATTERN_YYYY_MM_DD_HH_MM));
        }

        private void MenuItemInsertDate_Click(object sender, RoutedEventArgs args)
        {
            InsertText(DateTime.Now.ToString(DateStyles.PATTERN_YYYY_MM_DD));
        }

        private void MenuItemInsertTime_Click(object sender, RoutedEventArgs args)
        {
            InsertText(DateTime.Now.ToString(DateStyles.PATTERN_HH_MM));
        }

        private void MenuItemInsertWeek_Click(object sender, RoutedEventArgs args)
        {
            InsertText(DateTime.Now.ToString(DateStyles.PATTERN_DDDD));
        }

        private void MenuItemInsertSymbols_Click(object sender, RoutedEventArgs args)
        {
            // The UniformGrid makes the menu a grid 8 symbols wide, not a single column.
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(UniformGrid));
            panel.SetValue(UniformGrid.ColumnsProperty, 8);
            ContextMenu menu = new ContextMenu
            {
                Placement = PlacementMode.MousePoint,
                ItemsPanel = new ItemsPanelTemplate(panel)
            };

            foreach (string symbol in Symbols)
            {
                MenuItem item = new MenuItem { Header = symbol };
                // Each foreach iteration has its own symbol variable, so each item inserts its own
                // symbol.
                item.Click += (itemSender, itemArgs) => InsertText(symbol);
                menu.Items.Add(item);
            }
            menu.IsOpen = true;
        }

        private void MenuItemInsertEmojis_Click(object sender, RoutedEventArgs args)
        {
            EmojisWindow window = new EmojisWindow
            {
                Owner = Window.GetWindow(this)
            };

            window.ChooseEmoji += emojiModel => InsertText(emojiModel.Content);
            window.ShowDialog();
        }

        private void MenuItemHeader1_Click(object sender, RoutedEventArgs args)
        {
            // The header size is based on the document's current font size, as LoadDocument does
            // when it parses Markdown.
            ToggleBlock("Header1", paragraph => parser.ApplyHeader(paragraph, 1, RichTextBoxContent.Document.FontSize));
        }

        private void MenuItemHeader2_Click(object sender, RoutedEventArgs args)
        {
            ToggleBlock("Header2", paragraph => parser.ApplyHeader(paragraph, 2, RichTextBoxContent.Document.FontSize));
        }

        private void MenuItemHeader3_Click(object sender, RoutedEventArgs args)
        {
            ToggleBlock("Header3", paragraph => parser.ApplyHeader(paragraph, 3, RichTextBoxContent.Document.FontSize));
        }

        /// <summary>
        /// Inside a link this edits it (EditLinkWindow); elsewhere it inserts one in place of the
        /// selection, whose text is the title offered (InsertLinkWindow).
        /// </summary>
        private void MenuItemLink_Click(object sender, RoutedEventArgs args)
        {
            TextSelection selection = RichTextBoxContent.Selection;
            // Only the selection's start decides whether a link is edited or a new one is
            // inserted.
            Hyperlink hyperlink = FindHyperlink(selection.Start);

            if (hyperlink != null)
            {
                EditLinkWindow window = new EditLinkWindow
                {
                    Owner = Window.GetWindow(this),
                    LinkTitle = new TextRange(hyperlink.ContentStart, hyperlink.ContentEnd).Text,
                    Url = hyperlink.Tag as string ?? hyperlink.NavigateUri?.ToString()
                };
                window.EditLink += (title, url) =>
                {
                    // The title replaces all of the link's inlines with one plain Run, so
                    // formatting inside the old title is dropped.
                    hyperlink.Inlines.Clear();
                    hyperlink.Inlines.Add(new Run(title));
                    SetLink(hyperlink, url);
                    MarkModified();
                };
                window.ShowDialog();
            }
            else
            {
                InsertLinkWindow window = new InsertLinkWindow
                {
                    Owner = Window.GetWindow(this),
                    LinkTitle = selection.Text
                };
                window.InsertLink += (title, url) =>
                {
                    // The selection is emptied first, so the new link takes the place of the
                    // selected text at its start.
                    selection.Text = string.Empty;
                    SetLink(new Hyperlink(new Run(title), selection.Start), url);
                    MarkModified();
                };
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Copies the chosen files into the note's assets, lists them as its attachments and shows
        /// them after the caret's paragraph.
        /// </summary>
        private void MenuItemAttachments_Click(object sender, RoutedEventArgs args)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Multiselect = true,
                Title = Languages.SelectFiles,
                Filter = Languages.AllFiles + "|*.*"
            };

            if (noteModel != null && dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                // Files past Constants.MaximumNumberOfSelectFiles are dropped without a message.
                string[] fileNames = dialog.FileNames.Take(Constants.MaximumNumberOfSelectFiles).ToArray();
                List<Block> blocks = new List<Block>();

                // Only the paths that AttachmentHelper.Copy returns are listed and shown, one
                // block each, in the order its values come.
                foreach (string path in AttachmentHelper.Copy(noteModel.NoteEntity, fileNames).Values)
                {
                    noteModel.AddAttachment(path);
                    blocks.Add(parser.MakeAttachment(path));
                }
                InsertBlocks(blocks);
            }
        }

        private void MenuItemHorizontalRule_Click(object sender, RoutedEventArgs args)
        {
            InsertBlocks(new[] { parser.MakeHorizontalRule() });
        }

        private void MenuItemBulletedList_Click(object sender, RoutedEventArgs args)
        {
            ToggleList(EditingCommands.ToggleBullets, "BulletedList");
        }

        private void MenuItemNumberedList_Click(object sender, RoutedEventArgs args)
        {
            ToggleList(EditingCommands.ToggleNumbering, "NumberedList");
        }

        /// <summary>
        /// A check list item is a paragraph that starts with its check box.
        /// </summary>
        private void MenuItemChecklist_Click(object sender, RoutedEventArgs args)
        {
            // Each paragraph is toggled on its own, so a mixed selection swaps states: ticked
            // items lose their box and the others gain one.
            foreach (Paragraph paragraph in GetSelectedParagraphs())
            {
                if ("Checklist".Equals(paragraph.Tag))
                {
                    // Only a leading InlineUIContainer is taken as the check box; the tag is
                    // cleared either way.
                    if (paragraph.Inlines.FirstInline is InlineUIContainer checkBox)
                    {
                        paragraph.Inlines.Remove(checkBox);
                    }
                    paragraph.Tag = null;
                }
                else
                {
                    // A header, quote or code look is dropped before the box goes in.
                    MarkdownParser.ClearBlockStyle(paragraph);
                    // InsertBefore needs an existing first inline, so an empty paragraph gets the
                    // box through Add.
                    if (paragraph.Inlines.FirstInline == null)
                    {
                        paragraph.Inlines.Add(MarkdownParser.MakeCheckBox(false));
                    }
                    else
                    {
                        paragraph.Inlines.InsertBefore(paragraph.Inlines.FirstInline, MarkdownParser.MakeCheckBox(false));
                    }
                    paragraph.Tag = "Checklist";
                }
            }
            MarkModified();
        }

        private void MenuItemBlockQuote_Click(object sender, RoutedEventArgs args)
        {
            ToggleBlock("BlockQuote", parser.ApplyBlockQuote);
        }

        private void MenuItemInlineCode_Click(object sender, RoutedEventArgs args)
        {
            WrapSelection(parser.ApplyInlineCode);
        }

        private void MenuItemCodeBlock_Click(object sender, RoutedEventArgs args)
        {
            ToggleBlock("CodeBlock", parser.ApplyCodeBlock);
        }

        private void MenuItemBold_Click(object sender, RoutedEventArgs args)
        {
            WrapSelection(span => span.FontWeight = FontWeights.Bold);
        }

        private void MenuItemItalic_Click(object sender, RoutedEventArgs args)
        {
            WrapSelection(span => span.FontStyle = FontStyles.Italic);
        }

        private void MenuItemUnderline_Click(object sender, RoutedEventArgs args)
        {
            WrapSelection(span => span.TextDecorations = TextDecorations.Underline);
        }

        private void MenuItemStrikethrough_Click(object sender, RoutedEventArgs args)
        {
            WrapSelection(span => span.TextDecorations = TextDecorations.Strikethrough);
        }

        /// <summary>
        /// Drops the text formats of the selection and the header, quote and code looks of its
        /// paragraphs; check list items stay.
        /// </summary>
        private void MenuItemClearFormats_Click(object sender, RoutedEventArgs args)
        {
            // ClearAllProperties removes the character formats inside the selection, such as bold
            // and italic; the loop below handles the paragraph looks.
            RichTextBoxContent.Selection.ClearAllProperties();
            foreach (Paragraph paragraph in GetSelectedParagraphs())
            {
                if (!"Checklist".Equals(paragraph.Tag))
                {
                    MarkdownParser.ClearBlockStyle(paragraph);
                }
            }
            MarkModified();
        }

        #endregion
    }
}
