/*
 * Exports a note as a bundle folder and packs it into an archive. Generate writes the note text as
 * text.markdown, and a JSON description of the note with its folder and category as info.json.
 * Pack clears any previous archive for the note, calls Generate and zips the folder into the
 * exports directory.
 */
using Newtonsoft.Json;
using AlvoLio.Compress;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Manager;
using AlvoLio.Storage;
using System;
using System.IO;

namespace AlvoLio.Export
{
    public class TextBundleWrapper
    {
        #region Constructor Region
        private TextBundleWrapper() { }
        #endregion Constructor Region
        #region Method Region
        public static string Generate(NoteEntity noteEntity)
        {
            string root = DirectoryHelper.GetBundle(noteEntity);

            try
            {
                // TextGenerator.Create skips blank text, so a note with empty Text gets no
                // text.markdown.
                TextGenerator.Create(Path.Combine(root, "text.markdown"), noteEntity.Text);

                FolderEntity folderEntity = FolderManager.GetInstance().Get(noteEntity.FolderId);
                CategoryEntity categoryEntity = CategoryManager.GetInstance().Get(folderEntity.CategoryId);

                TextBundleEntity textBundleEntity = new TextBundleEntity
                {
                    CategoryEntity = categoryEntity,
                    FolderEntity = folderEntity,
                    NoteEntity = noteEntity
                };
                // Camel-case names make properties such as NoteEntity appear as noteEntity in
                // info.json.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                };
                string json = JsonConvert.SerializeObject(textBundleEntity, Formatting.Indented, settings);

                TextGenerator.Create(Path.Combine(root, "info.json"), json);
            }
            catch (Exception ex)
            {
                // A failed lookup or write is only logged: files written before it stay, and root
                // is still returned.
                Logs.Print(ex);
            }
            finally
            {
                // Runs whether or not the writes succeeded; its return value is discarded.
                DirectoryHelper.GetAssets(noteEntity);
            }

            return root;
        }
        public static string Pack(NoteEntity noteEntity)
        {
            string destination = Path.Combine(DirectoryHelper.GetDirectory(DirectoryHelper.NameExports), Extensions.AddExtension(noteEntity.Identifier, Extensions.TEXT_PACK));

            // A stale archive is removed before zipping. If deleting fails, the error is logged
            // and zipping still goes ahead.
            if (File.Exists(destination))
            {
                try
                {
                    File.Delete(destination);
                }
                catch (Exception ex)
                {
                    Logs.Print(ex);
                }
            }

            string root = Generate(noteEntity);
            ShapeZip zip = new ShapeZip();

            return zip.Zip(root, destination);
        }
        #endregion Method Region
    }
}
