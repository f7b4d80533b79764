/*
 * Checks the data layer against the workspace database that the constructor opens before each
 * test: NoteManager, FolderManager and CategoryManager write, and QueryManager, the accessors and
 * InformationAccessor read back. Tests make their own folders and notes and assert by id, within
 * their own folder or by a difference in counts, so other rows in the database do not upset them.
 * Folder and category checks call Reset before reading, so the values come back through a fresh
 * load rather than the objects just written. One test inspects this process's open file
 * descriptors and one checks the ISO date pattern.
 */
using AlvoLio.Accessor;
using AlvoLio.Entity;
using AlvoLio.Manager;
using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace AlvoLio.Tests
{
    public class DataLayerTests
    {
        private readonly NoteManager notes = NoteManager.GetInstance();
        private readonly FolderManager folders = FolderManager.GetInstance();
        private readonly QueryManager query = new QueryManager();

        public DataLayerTests()
        {
            Workspace.Open();
        }

        /// <summary>
        /// Matches by Id, not by reference, so it holds whether or not a query returns the same
        /// objects that were written.
        /// </summary>
        private static bool Has(System.Collections.Generic.List<NoteEntity> list, NoteEntity note) => list.Any(n => n.Id == note.Id);

        [Fact]
        public void NoteIsEditedPinnedMovedTrashedRestoredAndDeleted()
        {
            var first = Workspace.NewFolder("First");
            var second = Workspace.NewFolder("Second");
            var note = Workspace.NewNote(first, "Tom & Jerry");

            note.Text = "Tom & Jerry's show";
            notes.Update(note);
            // Single also asserts the edit added no second note to the folder.
            Assert.Equal("Tom & Jerry's show", query.List(first).Single().Text);

            var other = Workspace.NewNote(first, "other");
            notes.Pin(other);
            // The pinned note comes first although it was added after the one it precedes.
            Assert.Equal(new[] { other.Id, note.Id }, query.ListWithPinned(first).Select(n => n.Id));
            notes.Unpin(other);
            Assert.False(query.List(first).Single(n => n.Id == other.Id).Pinned);

            notes.Move(note, second);
            Assert.False(Has(query.List(first), note));
            Assert.True(Has(query.List(second), note));

            // A trashed note leaves its folder's list and shows only in the trash.
            notes.Trash(note);
            Assert.False(Has(query.List(second), note));
            Assert.True(Has(query.ListTrashed(), note));

            // Moving a trashed note into a folder also takes it out of the trash, so Move serves
            // as restore.
            notes.Move(note, second);
            Assert.True(Has(query.List(second), note));
            Assert.False(Has(query.ListTrashed(), note));

            notes.Trash(note);
            // Emptying the trash keeps the note in the database, listed by ListDeleted instead of
            // ListTrashed.
            notes.EmptyTrash();
            Assert.False(Has(query.ListTrashed(), note));
            Assert.True(Has(query.ListDeleted(), note));

            // Delete applies to a note that was never trashed as well.
            notes.Delete(other);
            Assert.False(Has(query.List(), other));
        }

        /// <summary>
        /// Export workspace zips Database.db while the program runs, which Windows refuses while a
        /// handle with write access is open on it.
        /// </summary>
        [Fact]
        public void NoHandleOnTheDatabaseOutlivesAQuery()
        {
            Workspace.NewNote(Workspace.NewFolder("Handles"), "zipped while the program runs");
            Assert.NotEmpty(query.List());

            // Lists /proc/<pid>/fd with ls -l, which shows each descriptor's target path, so an
            // open database file would appear by name; this needs Linux. The check covers every
            // handle, not only ones opened for writing.
            var ls = Process.Start(new ProcessStartInfo("ls", $"-l /proc/{Process.GetCurrentProcess().Id}/fd") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.DoesNotContain(Database.DatabaseHelper.Name, ls.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void SearchFindsWordsWithSymbolsAndLeavesOutTrashedNotes()
        {
            var folder = Workspace.NewFolder("Search");
            var note = Workspace.NewNote(folder, "Costs 50% (net) for R&D_team");
            var trashed = Workspace.NewNote(folder, "Costs 50% (net) trashed");
            notes.Trash(trashed);

            // Results are narrowed to this test's folder, as notes of other tests may hold the
            // same words; the trashed note with the same phrase is left out.
            Assert.Equal(new[] { note.Id }, query.Query("50% (net)").Where(n => n.FolderId == folder.Id).Select(n => n.Id));
            Assert.Equal(new[] { note.Id }, query.Query("R&D_team").Where(n => n.FolderId == folder.Id).Select(n => n.Id));
            // A doubled % matches nothing anywhere in the database, so % is matched as itself and
            // not as a wildcard.
            Assert.Empty(query.Query("50%% (net)"));
            // A query of only spaces returns no notes at all.
            Assert.Empty(query.Query("  "));
        }

        [Fact]
        public void TodayAttachmentsAndCountsListTheirNotesOnly()
        {
            var folder = Workspace.NewFolder("Lists");
            var today = Workspace.NewNote(folder, "today");
            var old = new NoteEntity(Workspace.NewId()) { FolderId = folder.Id, Text = "old", Attachments = "a.png" };
            // The creation date is set two days back before Add, so this note falls outside
            // today's list.
            old.CreationDate = DateTimeOffset.Now.AddDays(-2).ToUnixTimeMilliseconds();
            notes.Add(old);

            Assert.True(Has(query.ListToday(), today));
            Assert.False(Has(query.ListToday(), old));
            // Only the note whose Attachments is set is listed as having attachments.
            Assert.True(Has(query.ListWithAttachments(), old));
            Assert.False(Has(query.ListWithAttachments(), today));

            // Counts come back as strings; the total is read first and checked as a difference
            // because other tests' notes are counted too.
            int total = int.Parse(InformationAccessor.GetNoteCount());
            Assert.Equal("2", InformationAccessor.GetNoteCount(folder));
            // A trashed note no longer counts: the folder goes from 2 to 1 and the total drops by
            // one.
            notes.Trash(today);
            Assert.Equal("1", InformationAccessor.GetNoteCount(folder));
            Assert.Equal((total - 1).ToString(), InformationAccessor.GetNoteCount());
        }

        [Fact]
        public void FolderIsRenamedMovedAndDeletedWithItsNotesTrashed()
        {
            var categories = CategoryManager.GetInstance();
            var category = new CategoryEntity(Workspace.NewId()) { Name = "Work", Color = 0x123456 };
            categories.Add(category);
            var folder = Workspace.NewFolder("Draft");
            var note = Workspace.NewNote(folder, "in the folder");

            folder.Name = "Final";
            folders.Update(folder);
            // Rename and move are both written before Reset, so the reload shows both.
            folders.Move(folder, category);
            folders.Reset();
            Assert.Equal("Final", folders.Get(folder.Id).Name);
            Assert.Equal(new[] { folder.Id }, folders.List(category).Select(f => f.Id));

            // Deleting the folder removes it and sends its note to the trash rather than deleting
            // it.
            folders.Delete(folder);
            folders.Reset();
            Assert.False(folders.Contains(folder.Id));
            Assert.True(Has(query.ListTrashed(), note));
        }

        [Fact]
        public void CategoryIsEditedAndDeleted()
        {
            var categories = CategoryManager.GetInstance();
            var category = new CategoryEntity(Workspace.NewId()) { Name = "Home" };
            categories.Add(category);

            category.Name = "House";
            // Ordered is written and read back along with the name.
            category.Ordered = 5;
            categories.Update(category);
            categories.Reset();
            Assert.Equal("House", categories.Get(category.Id).Name);
            Assert.Equal(5, categories.Get(category.Id).Ordered);

            categories.Delete(category);
            categories.Reset();
            Assert.False(categories.Contains(category.Id));
        }

        [Fact]
        public void IsoPatternWritesAndReadsMilliseconds()
        {
            var pattern = Common.DateStyles.PATTERN_YYYY_MM_DD_T_HH_MM_SS_SSS_Z;
            // Six milliseconds, which the pattern writes as the three digits 006.
            var time = new DateTime(2024, 1, 2, 3, 4, 5, 6);

            Assert.Equal("2024-01-02T03:04:05.006Z", time.ToString(pattern, System.Globalization.CultureInfo.InvariantCulture));
            // ParseExact turns the literal Z and the three fraction digits back into the same
            // DateTime.
            Assert.Equal(time, DateTime.ParseExact("2024-01-02T03:04:05.006Z", pattern, System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ResetStoresTheDefaultCategoryAndFolder()
        {
            // The default category is stored as not deletable, and the default folder has id
            // long.MaxValue inside it.
            Assert.Contains(new CategoryAccessor().List(), c => c.Id == SerializableEntity.DEFAULT_CATEGORY_ID && !c.Deletable);
            Assert.Contains(new FolderAccessor().List(), f => f.Id == long.MaxValue && f.CategoryId == SerializableEntity.DEFAULT_CATEGORY_ID);
            // An id that matches no folder, here -1, falls back to the default folder.
            Assert.Equal(long.MaxValue, folders.GetWithDefaultFolder(-1).Id);
        }
    }
}
