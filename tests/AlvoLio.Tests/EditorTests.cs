/*
 * Covers editor helpers without the window: TextUtils line normalization and indentation, the
 * emoji keyword table, the change notice of SymbolEmojiViewModel, and an edited note saved through
 * NoteManager and written out as a text bundle. Only the last test opens the workspace, as it
 * alone touches the database and bundle folders.
 */
using System.IO;
using AlvoLio.Entity;
using AlvoLio.Export;
using AlvoLio.Manager;
using AlvoLio.Markup;
using AlvoLio.Model;
using Xunit;

namespace AlvoLio.Tests
{
    public class EditorTests
    {
        [Fact]
        public void NormalizeGivesLinesTheParserSplits()
        {
            // CRLF and lone CR both become LF; the tab after c at column 1 pads to column 4 with
            // three spaces; the blank line of two spaces becomes empty; the trailing control
            // character is dropped and the text ends with three LFs.
            Assert.Equal("a\nb\nc   1\n\nd\n\n\n", TextUtils.Normalize("a\r\nb\rc\t1\n  \nd\x1A"));
        }

        [Fact]
        public void IndentOfListAndCodeLines()
        {
            // Tab stops are every four columns: one space reaches 1, the tab jumps to 4, two
            // spaces reach 6.
            Assert.Equal(6, TextUtils.CountIndent(" \t  - x"));
            // Best effort removes what indentation there is, two columns here, even though three
            // were asked for.
            Assert.Equal("- x", TextUtils.DedentLineBestEffort("  - x", 3));
            // Strict dedent fails when the line has fewer columns than asked, and then gives null.
            Assert.False(TextUtils.TryDedentLine("  x", 4, out string none));
            Assert.Null(none);
            // A single tab supplies the four columns on its own.
            Assert.True(TextUtils.TryDedentLine("\tcode", 4, out string code));
            Assert.Equal("code", code);
        }

        [Fact]
        public void KeywordGivesItsEmoji()
        {
            Assert.True(EmojiTable.TryGet("+1", out string emoji));
            Assert.Equal("\U0001F44D", emoji);
            Assert.False(EmojiTable.TryGet("no_such_keyword", out _));
        }

        [Fact]
        public void EmojiContentChangeNamesTheProperty()
        {
            SymbolEmojiViewModel model = SymbolEmojiViewModel.Obtain("a");
            string changed = null;
            model.PropertyChanged += (sender, args) => changed = args.PropertyName;
            model.Content = "b";
            Assert.Equal(nameof(SymbolEmojiViewModel.Content), changed);
        }

        [Fact]
        public void SavedNoteIsReadBackWithItsBundle()
        {
            Workspace.Open();
            NoteEntity noteEntity = Workspace.NewNote(Workspace.NewFolder("Editor"), "old");

            // As the editor saves an edit: styles, plain text and a new modification date.
            string styles = "<FlowDocument><Paragraph>new text</Paragraph></FlowDocument>";
            noteEntity.Styles = styles;
            noteEntity.Text = "new text";
            noteEntity.ModificationDate += 1000;
            NoteManager.GetInstance().Update(noteEntity);
            // Generate writes the note's bundle and returns its root folder, where text.markdown
            // holds the plain text.
            string root = TextBundleWrapper.Generate(noteEntity);

            NoteEntity saved = new QueryManager().List().Find(note => note.Id == noteEntity.Id);
            Assert.Equal("new text", saved.Text);
            Assert.Equal(styles, saved.Styles);
            // The raised modification date must come back unchanged, not restamped on save.
            Assert.Equal(noteEntity.ModificationDate, saved.ModificationDate);
            Assert.Equal("new text", File.ReadAllText(Path.Combine(root, "text.markdown")));
        }
    }
}
