using AlvoLio.Database;
using AlvoLio.Entity;
using AlvoLio.Manager;
using System.Threading;

namespace AlvoLio.Tests
{
    /// <summary>
    /// Opens the tests' workspace as the program's start does, and makes notes and folders of a
    /// test's own.
    /// </summary>
    internal static class Workspace
    {
        public static void Open()
        {
            DatabaseHelper.GetInstance().Initialize();
            CategoryManager.GetInstance().Reset();
            FolderManager.GetInstance().Reset();
        }

        /// <summary>
        /// Ids are millisecond stamps, so two made in the same millisecond would be one.
        /// </summary>
        public static long NewId()
        {
            Thread.Sleep(2);
            return SerializableEntity.GenerateId();
        }

        public static FolderEntity NewFolder(string name)
        {
            var folder = new FolderEntity(NewId()) { Name = name, CategoryId = SerializableEntity.DEFAULT_CATEGORY_ID };
            FolderManager.GetInstance().Add(folder);
            return folder;
        }

        public static NoteEntity NewNote(FolderEntity folder, string text)
        {
            var note = new NoteEntity(NewId()) { FolderId = folder.Id, Text = text };
            NoteManager.GetInstance().Add(note);
            return note;
        }
    }
}
