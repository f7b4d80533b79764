/*
 * Gathers notes (all of them, those in a category's folders, or those in one folder), turns each
 * into a text bundle on disk through TextBundleWrapper.Generate, and packs the resulting paths
 * into one zip at the destination through ShapeZip.Backup. Before a bundle is generated, a note
 * whose folder FolderManager does not know is given the default folder id. When there is nothing
 * to pack, no archive is written and the destination is left untouched.
 */
using System;
using System.Collections.Generic;
using AlvoLio.Compress;
using AlvoLio.Entity;
using AlvoLio.Export;
using AlvoLio.Manager;
using AlvoLio.Storage;

namespace AlvoLio.Backup
{
    public class BackupAgent
    {
        /// <summary>
        /// Private so the class is used only through its static methods.
        /// </summary>
        private BackupAgent()
        {

        }

        /// <summary>
        /// Backs up every note QueryManager.List returns; with zero notes the method returns
        /// without creating any file.
        /// </summary>
        public static void Backup(string destination)
        {
            List<string> list = new List<string>();
            QueryManager qm = new QueryManager();

            List<NoteEntity> entities = qm.List();
            if (entities.Count > 0)
            {
                FolderManager fm = FolderManager.GetInstance();
                foreach (NoteEntity entity in entities)
                {
                    long folderId = entity.FolderId;
                    if (!fm.Contains(folderId))
                    {
                        // The change is made on the in-memory entity before Generate runs, so the
                        // bundle carries the default folder instead of an id with no folder behind
                        // it.
                        entity.FolderId = SerializableEntity.DEFAULT_FOLDER_ID;
                    }

                    string path = TextBundleWrapper.Generate(entity);

                    list.Add(path);
                }

                ShapeZip zip = new ShapeZip();
                zip.Backup(list, destination);
            }
        }

        /// <summary>
        /// Walks every folder of the category and collects the bundles of their notes. The archive
        /// is written whenever the category has at least one folder, so a category whose folders
        /// are all empty still produces an archive with no entries.
        /// </summary>
        public static void Export(CategoryEntity categoryEntity, string destination)
        {
            List<string> list = new List<string>();

            FolderManager fm = FolderManager.GetInstance();
            List<FolderEntity> folders = fm.List(categoryEntity);
            if (folders.Count > 0)
            {
                QueryManager qm = new QueryManager();
                foreach (FolderEntity folder in folders)
                {
                    List<NoteEntity> entities = qm.List(folder);
                    if (entities.Count > 0)
                    {
                        foreach (NoteEntity entity in entities)
                        {
                            long folderId = entity.FolderId;
                            if (!fm.Contains(folderId))
                            {
                                entity.FolderId = SerializableEntity.DEFAULT_FOLDER_ID;
                            }

                            string path = TextBundleWrapper.Generate(entity);

                            list.Add(path);
                        }
                    }
                }

                ShapeZip zip = new ShapeZip();
                zip.Backup(list, destination);
            }
        }

        /// <summary>
        /// Same steps as Backup, limited to the notes QueryManager returns for this one folder.
        /// </summary>
        public static void Export(FolderEntity folderEntity, string destination)
        {
            List<string> list = new List<string>();

            QueryManager qm = new QueryManager();

            List<NoteEntity> entities = qm.List(folderEntity);
            if (entities.Count > 0)
            {
                FolderManager fm = FolderManager.GetInstance();
                foreach (NoteEntity entity in entities)
                {
                    long folderId = entity.FolderId;
                    if (!fm.Contains(folderId))
                    {
                        entity.FolderId = SerializableEntity.DEFAULT_FOLDER_ID;
                    }

                    string path = TextBundleWrapper.Generate(entity);

                    list.Add(path);
                }

                ShapeZip zip = new ShapeZip();
                zip.Backup(list, destination);
            }
        }
    }
}
