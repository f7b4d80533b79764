/*
 * Checks backup, restore, export and import of notes, along with the zip, file, name and charset
 * helpers they use. The constructor opens the workspace, Input gives each file a directory of its
 * own under DirectoryHelper, and Entries unzips an archive with ShapeZip to list its top-level
 * names. Tests build notes through Workspace and NoteManager, run BackupAgent, NoteImporter or
 * AttachmentHelper, and read results back through QueryManager or the files on disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AlvoLio.Backup;
using AlvoLio.Compress;
using AlvoLio.Entity;
using AlvoLio.Export;
using AlvoLio.Manager;
using AlvoLio.Migration;
using AlvoLio.Storage;
using Xunit;

namespace AlvoLio.Tests
{
    public class ImportExportTests
    {
        public ImportExportTests()
        {
            Workspace.Open();
        }

        private static List<NoteEntity> Notes(FolderEntity folder)
        {
            return new QueryManager().List(folder);
        }

        private static string Input(string name)
        {
            // A new id per call gives each file its own directory, so names such as note.md never
            // meet files from another test.
            return Path.Combine(DirectoryHelper.GetDirectory("Input" + Workspace.NewId()), name);
        }

        // The names at the top of an archive, unpacked as the program unpacks it (which stops at a
        // name met twice: the newest notes come first, so a test's own names are unpacked).
        private static IEnumerable<string> Entries(string zip)
        {
            var directory = new ShapeZip().Unzip(zip, Input("unzipped"));
            return Directory.GetFileSystemEntries(directory).Select(Path.GetFileName);
        }

        [Fact]
        public void BackupRestoresIntoEmptyWorkspace()
        {
            var a = Workspace.NewFolder("Work");
            var b = Workspace.NewFolder("Home");
            var notes = new[] { Workspace.NewNote(a, "one"), Workspace.NewNote(a, "two"), Workspace.NewNote(b, "three") };
            var backup = Input("backup.zip");

            // The backup is taken before the notes, their bundle folders and both folders are
            // removed, so the restore must bring everything back from the archive alone.
            BackupAgent.Backup(backup);
            foreach (var note in notes)
            {
                NoteManager.GetInstance().Crush(note);
                Directory.Delete(DirectoryHelper.GetBundle(note), true);
            }
            FolderManager.GetInstance().Delete(new List<FolderEntity> { a, b });
            FolderManager.GetInstance().Reset();
            // Reset is called first so the check reads the folder store rather than what the
            // manager held.
            Assert.Null(FolderManager.GetInstance().Get(a.Id));

            NoteImporter.Restore(backup);
            FolderManager.GetInstance().Reset();

            Assert.Equal("Work", FolderManager.GetInstance().Get(a.Id).Name);
            Assert.Equal("Home", FolderManager.GetInstance().Get(b.Id).Name);
            var restored = Notes(a).Concat(Notes(b)).OrderBy(n => n.Id).ToList();
            // Ids, folders, text and both dates must all survive the round trip.
            Assert.Equal(notes.Select(n => (n.Id, n.FolderId, n.Text, n.CreationDate, n.ModificationDate)),
                restored.Select(n => (n.Id, n.FolderId, n.Text, n.CreationDate, n.ModificationDate)));
        }

        [Fact]
        public void BackupPutsNoteOfMissingFolderIntoDefaultFolder()
        {
            // The folder is never stored, so the note points at a folder that does not exist.
            var note = Workspace.NewNote(new FolderEntity(Workspace.NewId()), "orphan");
            var backup = Input("orphan.zip");

            BackupAgent.Backup(backup);
            NoteManager.GetInstance().Crush(note);
            NoteImporter.Restore(backup);

            // On restore such a note lands in the default folder with its text intact.
            Assert.Contains(Notes(FolderManager.GetInstance().GetDefaultFolder()), n => n.Id == note.Id && n.Text == "orphan");
        }

        [Fact]
        public void ExportOfFolderHoldsItsNotesOnly()
        {
            var a = Workspace.NewFolder("A");
            var b = Workspace.NewFolder("B");
            var one = Workspace.NewNote(a, "one");
            var two = Workspace.NewNote(a, "two");
            Workspace.NewNote(b, "other");
            var export = Input("export.zip");

            BackupAgent.Export(a, export);

            // Exactly one textbundle per note of folder A, and none for the note in B.
            Assert.Equal(new[] { one.Identifier + ".textbundle", two.Identifier + ".textbundle" }.OrderBy(e => e), Entries(export).OrderBy(e => e));
        }

        [Fact]
        public void ZipOfSingleFileHoldsThatFile()
        {
            var file = Input("note.md");
            File.WriteAllText(file, "zipped alone");

            // Zip returns the path of the archive it wrote.
            var zip = new ShapeZip().Zip(file, Input("single.zip"));

            Assert.Equal(new[] { "note.md" }, Entries(zip));
        }

        [Fact]
        public void SavedStreamReplacesLongerFile()
        {
            var file = Input("Style.css");
            File.WriteAllText(file, "body { color: black; margin: 0; }");

            // The cast picks the Stream overload. Saving over a longer file must leave no tail of
            // the old content.
            Helper.IO.Save((Stream)new MemoryStream(Encoding.UTF8.GetBytes("p { }")), file);

            Assert.Equal("p { }", File.ReadAllText(file));
        }

        [Fact]
        public void OnlyFilesStartingWithAnImageSignatureAreImages()
        {
            var text = Input("text.txt");
            File.WriteAllText(text, "My Book of notes");
            var picture = Input("pic.png");
            File.WriteAllBytes(picture, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0 });

            // The text file's first bytes are plain text, so it is not taken for an image.
            Assert.False(Extensions.IsImage(text));
            Assert.True(Extensions.IsImage(picture));
        }

        [Fact]
        public void NameGuessedFromUrlFallsBackToRandomName()
        {
            // The last URL segment is used when it carries a file name.
            Assert.Equal("c.png", Helper.NameHelper.GuessNameFromUrl("http://example.invalid/b/c.png", ".png"));
            // A URL ending in a slash has no file name, so a random name with the given extension
            // is used.
            Assert.EndsWith(".png", Helper.NameHelper.GuessNameFromUrl("http://example.invalid/b.c/", ".png"));
            // A bare name that is not a URL also gets a random name.
            Assert.EndsWith(".png", Helper.NameHelper.GuessNameFromUrl("picture.png", ".png"));
        }

        [Fact]
        public void ImportFileTakesPicturesBesideIt()
        {
            var folder = Workspace.NewFolder("Imported");
            var markdown = Input("note.md");
            var picture = Path.Combine(Path.GetDirectoryName(markdown), "pic.png");
            File.WriteAllBytes(picture, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(markdown), "img"));
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(markdown), "img", "b.png"), "b");
            // Two local pictures, one beside the file and one in a subfolder, and one remote link.
            File.WriteAllText(markdown, "![a](pic.png) ![b](img/b.png) ![c](http://example.invalid/c.png)\n");

            NoteImporter.ImportFile(folder, markdown);

            // Links are rewritten from the last, so the earlier ones keep their places.
            var note = Assert.Single(Notes(folder));
            // Attachments are stored as file names joined by semicolons, with the subfolder
            // dropped, and the remote picture is not fetched.
            Assert.Equal("pic.png;b.png", note.Attachments);
            Assert.Equal("![a](Assets/pic.png) ![b](Assets/b.png) ![c](http://example.invalid/c.png)\n", note.Text);
            // The copied attachment has the same bytes as the picture beside the file.
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(AttachmentHelper.GetAttachments(note)[0]));
        }

        [Fact]
        public void TextPackImportsIntoChosenFolder()
        {
            var note = Workspace.NewNote(Workspace.NewFolder("From"), "packed text");
            File.WriteAllText(Path.Combine(DirectoryHelper.GetAssets(note), "a.txt"), "asset");
            // The asset file is written to the note's Assets folder and then recorded on the note.
            AttachmentHelper.AppendAttachment(note, "a.txt");
            var pack = TextBundleWrapper.Pack(note);
            var folder = Workspace.NewFolder("To");

            NoteImporter.ImportTextPack(folder, pack);

            var imported = Assert.Single(Notes(folder));
            // The imported note gets a new id instead of taking over the packed one.
            Assert.NotEqual(note.Id, imported.Id);
            Assert.Equal("packed text", imported.Text);
            // The single attachment travels inside the pack with its content.
            Assert.Equal("asset", File.ReadAllText(Assert.Single(AttachmentHelper.GetAttachments(imported))));
        }

        [Fact]
        public void AttachmentsExportHoldsEveryAttachment()
        {
            var folder = Workspace.NewFolder("Attachments");
            var names = new List<string>();
            foreach (var text in new[] { "first", "second" })
            {
                // Attachments are added before the note is stored, so they are saved along with
                // it.
                var note = new NoteEntity(Workspace.NewId()) { FolderId = folder.Id, Text = text };
                foreach (var name in new[] { text + "-1.png", text + "-2.png" })
                {
                    File.WriteAllText(Path.Combine(DirectoryHelper.GetAssets(note), name), name);
                    AttachmentHelper.AppendAttachment(note, name);
                    names.Add(name);
                }
                NoteManager.GetInstance().Add(note);
            }
            var export = Input("attachments.zip");

            AttachmentHelper.ExportAttachments(export);

            // The expected superset is the archive's names: every attachment written here must be
            // in it, while attachments of other notes may be there too.
            Assert.Subset(new HashSet<string>(Entries(export)), new HashSet<string>(names));
        }

        [Fact]
        public void LegacyAndUtf8FilesReadAsSameText()
        {
            var text = "Voilà l'été: déjà les crêpes et le café crème, à côté du théâtre où naïve Zoë mange des pâtés.";
            var legacy = Input("legacy.txt");
            var utf8 = Input("utf8.txt");
            // The same text is written once as windows-1252 and once as UTF-8 without a byte order
            // mark, so the reader must detect the charset from the bytes alone.
            File.WriteAllText(legacy, text, Encoding.GetEncoding("windows-1252"));
            File.WriteAllText(utf8, text, new UTF8Encoding(false));

            Assert.Equal(text, TextGenerator.GetWithCharsetDetector(legacy));
            Assert.Equal(text, TextGenerator.GetWithCharsetDetector(utf8));
            // A missing file reads as an empty string rather than an error.
            Assert.Equal(string.Empty, TextGenerator.GetWithCharsetDetector(utf8 + ".missing"));
        }
    }
}
