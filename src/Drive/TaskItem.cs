using AlvoLio.Entity;
using AlvoLio.Export;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Migration;
using AlvoLio.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace AlvoLio.Drive
{
    /// <summary>
    /// Synchronizes the local notes with the synchronized folder of one drive, through its
    /// accessor. Each note travels as the text pack named after its identifier.
    /// </summary>
    public class TaskItem<T> : SynchronizationTask
    {
        private readonly DriveAccessor<T> accessor;

        public TaskItem(string name, DriveAccessor<T> accessor)
            : base(name)
        {
            this.accessor = accessor;
        }

        /// <summary>
        /// The later modification wins: a newer local note is uploaded, or, when deleted, its
        /// remote pack is renamed with the DELETED extension for Clean to remove; a newer remote
        /// pack whose entity tag the note did not record comes down. A note only on one side is
        /// copied to the other. The entity tags of the packs moved are recorded at the end. The
        /// dates are compared in whole seconds, as Dropbox keeps them.
        /// </summary>
        public override void Run(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            accessor.Initialize();

            Dictionary<string, DriveFileItem<T>> remoteItems = new Dictionary<string, DriveFileItem<T>>();
            foreach (DriveFileItem<T> item in accessor.ListSynchronizedFolder())
            {
                if (!item.IsDirectory)
                {
                    remoteItems[item.Name] = item;
                }
            }

            QueryManager queryManager = new QueryManager();
            List<NoteEntity> notes = queryManager.List();
            notes.AddRange(queryManager.ListTrashed());
            notes.AddRange(queryManager.ListDeleted());

            List<string> names = new List<string>();
            foreach (NoteEntity noteEntity in notes)
            {
                token.ThrowIfCancellationRequested();
                string name = Extensions.AddExtension(noteEntity.Identifier, Extensions.TEXT_PACK);
                if (!remoteItems.TryGetValue(name, out DriveFileItem<T> item))
                {
                    if (!noteEntity.Deleted)
                    {
                        Upload(noteEntity);
                        names.Add(name);
                    }
                    continue;
                }
                remoteItems.Remove(name);
                long local = noteEntity.ModificationDate / 1000, remote = item.ModificationDate / 1000;
                if (local > remote)
                {
                    if (noteEntity.Deleted)
                    {
                        accessor.Rename(item, name + Extensions.DELETED);
                    }
                    else
                    {
                        Upload(noteEntity);
                        names.Add(name);
                    }
                }
                else if (local < remote && !string.Equals(noteEntity.EntityTag, item.EntityTag))
                {
                    Download(item);
                    names.Add(name);
                }
            }

            foreach (DriveFileItem<T> item in remoteItems.Values)
            {
                token.ThrowIfCancellationRequested();
                if (item.Name.EndsWith(Extensions.TEXT_PACK, StringComparison.OrdinalIgnoreCase))
                {
                    Download(item);
                    names.Add(item.Name);
                }
            }

            accessor.Clean();

            if (names.Count > 0)
            {
                Record(names);
            }
        }

        private void Upload(NoteEntity noteEntity)
        {
            string path = TextBundleWrapper.Pack(noteEntity);
            CustomProperty property = new CustomProperty
            {
                CreationDate = noteEntity.CreationDate,
                ModificationDate = noteEntity.ModificationDate
            };
            accessor.UploadToSynchronizedFolder(path, property, MimeType.APPLICATION_ZIP);
            File.Delete(path);
        }

        /// <summary>
        /// Restores the pack with its ids, so it replaces the local note of the same id.
        /// </summary>
        private void Download(DriveFileItem<T> item)
        {
            string path = Path.Combine(DirectoryHelper.GetDirectory(DirectoryHelper.GetSynchronizationFolder()), item.Name);
            accessor.Download(item, path);
            NoteImporter.Restore(path);
            File.Delete(path);
        }

        /// <summary>
        /// Stores on each note whose pack was moved the entity tag the drive now lists for it, so
        /// the next run leaves that pack alone until it changes.
        /// </summary>
        private void Record(List<string> names)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            foreach (DriveFileItem<T> item in accessor.ListSynchronizedFolder())
            {
                tags[item.Name] = item.EntityTag;
            }

            QueryManager queryManager = new QueryManager();
            List<NoteEntity> notes = queryManager.List();
            notes.AddRange(queryManager.ListTrashed());
            foreach (NoteEntity noteEntity in notes)
            {
                string name = Extensions.AddExtension(noteEntity.Identifier, Extensions.TEXT_PACK);
                if (names.Contains(name) && tags.TryGetValue(name, out string tag))
                {
                    noteEntity.EntityTag = tag;
                    NoteManager.GetInstance().Update(noteEntity);
                }
            }
        }
    }
}
