using System.Drawing;
using AlvoLio.Accessor;
using AlvoLio.Entity;
using AlvoLio.Manager;
using AlvoLio.Model;
using Xunit;

namespace AlvoLio.Tests
{
    /// <summary>
    /// What the category and folder dialogs do, through the managers and view models they call.
    /// </summary>
    public class CategoryFolderTests
    {
        private readonly CategoryManager categories = CategoryManager.GetInstance();
        private readonly FolderManager folders = FolderManager.GetInstance();

        public CategoryFolderTests()
        {
            Workspace.Open();
        }

        /// <summary>
        /// As CreateCategoryWindow stores a category: the palette's hex colour as ARGB.
        /// </summary>
        private CategoryEntity NewCategory(string color)
        {
            var category = new CategoryEntity(Workspace.NewId()) { Name = "Category", Color = ColorTranslator.FromHtml(color).ToArgb() };
            categories.Add(category);
            return category;
        }

        /// <summary>
        /// As CreateFolderWindow stores a folder in the category it was opened for.
        /// </summary>
        private FolderEntity NewFolder(CategoryEntity category)
        {
            var folder = new FolderEntity(Workspace.NewId()) { CategoryId = category.Id, Name = "Folder" };
            folders.Add(folder);
            return folder;
        }

        [Fact]
        public void DeletedCategoryTrashesOnlyItsNotes()
        {
            var deleted = NewCategory("#38B0EB");
            var kept = NewCategory("#38B0EB");
            var trashedNote = Workspace.NewNote(NewFolder(deleted), "trashed");
            var keptNote = Workspace.NewNote(NewFolder(kept), "kept");

            categories.Delete(deleted);

            var accessor = new NoteAccessor();
            Assert.Contains(accessor.ListTrashed(), note => note.Id == trashedNote.Id);
            Assert.Contains(accessor.List(keptNote.FolderId), note => note.Id == keptNote.Id);
            Workspace.Open();
            Assert.False(categories.Contains(deleted.Id));
            Assert.False(folders.Contains(trashedNote.FolderId));
            Assert.True(folders.Contains(keptNote.FolderId));
        }

        [Fact]
        public void MovedFolderListsUnderItsNewCategoryOnly()
        {
            var source = NewCategory("#38B0EB");
            var target = NewCategory("#38B0EB");
            NewFolder(source);
            NewFolder(target);
            // The navigation moves the entity its category's model listed.
            var folder = folders.List(source)[0];

            folders.Move(folder, target);

            // Read from the cache, as the dialogs list folders without a reload.
            Assert.Empty(folders.List(source));
            Assert.Equal(2, folders.List(target).Count);
        }

        [Fact]
        public void RenamedFolderIsReadBack()
        {
            var folder = NewFolder(NewCategory("#38B0EB"));

            FolderViewModel.Obtain(folder).Rename("Plans for '25");

            folders.Reset();
            Assert.Equal("Plans for '25", folders.Get(folder.Id).Name);
        }

        [Fact]
        public void NewCategoryColorIsReadBack()
        {
            var category = NewCategory("#FF5A7C");

            categories.Reset();
            Assert.Equal("#FF5A7C", categories.GetColor(categories.Get(category.Id)));
        }
    }
}
