/*
 * Gives one shared place for note changes, writing each change straight through NoteAccessor with
 * no cache. Removal happens in steps: Trash sets Trashed, Delete sets Deleted, and only Crush
 * removes the note through accessor.Delete. Move clears Trashed, so it also restores a note from
 * the trash.
 */
using AlvoLio.Accessor;
using AlvoLio.Entity;
using System;
using System.Collections.Generic;

namespace AlvoLio.Manager
{
    public class NoteManager
    {
        private static readonly Lazy<NoteManager> Instance = new Lazy<NoteManager>(() =>
        {
            return new NoteManager();
        });

        private readonly NoteAccessor accessor = new NoteAccessor();

        private NoteManager()
        {
        }

        public void Add(NoteEntity noteEntity)
        {
            accessor.Add(noteEntity);
        }

        /// <summary>
        /// Pin and Unpin leave ModificationDate alone. Move, Trash and Delete stamp the current
        /// time in Unix milliseconds.
        /// </summary>
        public void Pin(NoteEntity noteEntity)
        {
            noteEntity.Pinned = true;
            accessor.Update(noteEntity);
        }

        public void Unpin(NoteEntity noteEntity)
        {
            noteEntity.Pinned = false;
            accessor.Update(noteEntity);
        }

        /// <summary>
        /// Deleted is not cleared here, only Trashed.
        /// </summary>
        public void Move(NoteEntity noteEntity, FolderEntity folderEntity)
        {
            noteEntity.FolderId = folderEntity.Id;
            noteEntity.ModificationDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            noteEntity.Trashed = false;
            accessor.Update(noteEntity);
        }

        public void Trash(NoteEntity noteEntity)
        {
            noteEntity.ModificationDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            noteEntity.Trashed = true;
            accessor.Update(noteEntity);
        }

        public void Trash(List<NoteEntity> list)
        {
            foreach (NoteEntity note in list)
            {
                Trash(note);
            }
        }

        /// <summary>
        /// A soft delete: the note stays stored with Deleted set.
        /// </summary>
        public void Delete(NoteEntity noteEntity)
        {
            noteEntity.ModificationDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            noteEntity.Deleted = true;
            accessor.Update(noteEntity);
        }

        public void Update(NoteEntity noteEntity)
        {
            accessor.Update(noteEntity);
        }

        public void Crush(NoteEntity noteEntity)
        {
            accessor.Delete(noteEntity);
        }

        /// <summary>
        /// The copy gets a new id plus the folder, device, text, attachment and style fields.
        /// Fields such as Pinned and the dates are left to the NoteEntity constructor. Attachment
        /// files are copied before the new note is stored.
        /// </summary>
        public NoteEntity Duplicate(NoteEntity noteEntity)
        {
            NoteEntity newNote = new NoteEntity(SerializableEntity.GenerateId())
            {
                FolderId = noteEntity.FolderId,
                EditedDevice = noteEntity.EditedDevice,
                Text = noteEntity.Text,
                Attachments = noteEntity.Attachments,
                Styles = noteEntity.Styles
            };

            AttachmentHelper.Copy(noteEntity, newNote);
            accessor.Add(newNote);

            return newNote;
        }

        public void EmptyTrash()
        {
            accessor.EmptyTrash();
        }

        public static NoteManager GetInstance()
        {
            return Instance.Value;
        }
    }
}
