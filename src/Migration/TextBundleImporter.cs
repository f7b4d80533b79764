/*
 * Reads text bundles, directories holding an info.json plus a markdown text file and an assets
 * folder, into notes. Parse accepts one bundle or walks a tree, and for each bundle chooses by the
 * creator identifier in info.json: this app's own identifiers are restored with their stored
 * entities when no destination folder is set and imported otherwise, Bear bundles go to
 * ImportBear, and any other creator is imported. Importing gives each note a new id and places it
 * in the destination or default folder, while restoring keeps the bundle's ids.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Storage;
using AlvoLio.Export;
using AlvoLio.Markup;

namespace AlvoLio.Migration
{
    public class TextBundleImporter
    {
        /// <summary>
        /// When null, Parse restores this app's own bundles as stored; when set, every imported
        /// note goes into this folder.
        /// </summary>
        FolderEntity destinationFolderEntity;
        /// <summary>
        /// Both names are tried in this order and a later hit overwrites the earlier text, so a
        /// bundle holding both files ends up with the text of text.markdown.
        /// </summary>
        private readonly string[] names = new[] {"text.md", "text.markdown"};
        
        // parse tag
        private readonly bool parseTag = true;

        public TextBundleImporter()
        {

        }

        public FolderEntity DestinationFolderEntity
        {
            get => destinationFolderEntity;
            set => destinationFolderEntity = value;
        }

        public void Parse(string directory)
        {
            void ParseDirectory(string path)
            {
                var json = TextGenerator.Get(Path.Combine(path, "info.json"));
                // A failure to read or deserialize info.json, or a null result, throws out of
                // Parse, so bundles later in the same walk are not reached.
                var bundleEntity = JsonConvert.DeserializeObject<TextBundleEntity>(json);
                var identifier = bundleEntity.CreatorIdentifier;
                
                if (string.Equals(identifier, "com.alvolio.android", StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(identifier, "com.alvolio.desktop", StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(identifier, "com.colanotes.android", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (destinationFolderEntity == null)
                    {
                        RestoreTextBundle(path, bundleEntity);
                    }
                    else
                    {
                        ImportTextBundle(path);
                    }
                }
                else if (string.Equals(identifier, "net.shinyfrog.bear", StringComparison.CurrentCultureIgnoreCase))
                {
                    ImportBear(path, json);
                }
                else
                {
                    ImportTextBundle(path);
                }
            }
            
            // a single textbundle directory
            if (File.Exists(Path.Combine(directory, "info.json")))
            {
                ParseDirectory(directory);
                return;
            }

            // Only direct subdirectories are listed here; deeper levels are reached through the
            // recursive Parse call below.
            var directories = Directory.GetDirectories(directory, "*", SearchOption.TopDirectoryOnly);

            foreach (var item in directories)
            {
                var attribute = File.GetAttributes(item);

                if (attribute.HasFlag(FileAttributes.Directory))
                {
                    var name = new DirectoryInfo(item).Name;

                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        // textbundle or bear note
                        if (name.EndsWith(Extensions.TEXT_BUNDLE, StringComparison.OrdinalIgnoreCase) ||
                            name.EndsWith(Extensions.BEAR_NOTE, StringComparison.OrdinalIgnoreCase))
                        {
                            // A directory named like a bundle but lacking info.json is skipped and
                            // not searched further.
                            if (File.Exists(Path.Combine(item, "info.json")))
                            {
                                ParseDirectory(item);
                            }
                        }
                        else
                        {
                            // Any other directory is treated as a container and searched the same
                            // way, to any depth.
                            Parse(item);
                        }
                    }
                }
            }
        }

        public void RestoreTextBundle(string bundle, TextBundleEntity bundleEntity)
        {
            // category
            var categoryEntity = bundleEntity.CategoryEntity;

            if (categoryEntity != null)
            {
                CategoryManager.GetInstance().Add(categoryEntity);
            }

            // folder
            FolderManager folderManager = FolderManager.GetInstance();
            var folderEntity = bundleEntity.FolderEntity;

            if (folderEntity == null)
            {
                // A bundle without a folder uses the default folder, which is not added again.
                folderEntity = folderManager.GetDefaultFolder();
            }
            else
            {
                // A folder already known by id keeps its current Pinned value over the one stored
                // in the bundle.
                if (folderManager.Contains(folderEntity.Id))
                {
                    var preFolder = folderManager.Get(folderEntity.Id);
                    folderEntity.Pinned = preFolder.Pinned;
                }
                
                folderManager.Add(folderEntity);
            }

            // note
            var noteEntity = bundleEntity.NoteEntity;

            if (noteEntity != null)
            {
                // The note keeps its stored id but is moved to whichever folder was resolved
                // above.
                noteEntity.FolderId = folderEntity.Id;

                foreach (var name in names)
                {
                    var textFile = Path.Combine(bundle, name);
                    
                    if (File.Exists(textFile))
                    {
                        noteEntity.Text = TextGenerator.Get(textFile);
                    }
                }

                // The attachment list is cleared and rebuilt only from asset files that exist
                // after copying, so entries stored with the note but missing from the bundle are
                // dropped.
                noteEntity.Attachments = string.Empty;

                var assetsDirectory = Path.Combine(bundle, "assets");
                
                if (Directory.Exists(assetsDirectory))
                {
                    foreach (var file in Directory.GetFiles(assetsDirectory))
                    {
                        var dest = Path.Combine(DirectoryHelper.GetAssets(noteEntity), Path.GetFileName(file));
                        AlvoLio.Helper.IO.Copy(file, dest);

                        if (File.Exists(dest))
                        {
                            AttachmentHelper.AppendAttachment(noteEntity, dest);
                        }
                    }
                }

                // MarkdownBuilder.Parse runs after the assets are copied and listed, and its
                // result replaces the text before the note is saved and its bundle generated.
                noteEntity.Text = MarkdownBuilder.Parse(noteEntity, noteEntity.Text);
                NoteManager.GetInstance().Add(noteEntity);

                TextBundleWrapper.Generate(noteEntity);
            }
        }

        // re-generate uuid
        public void ImportTextBundle(string bundle)
        {
            var folderEntity = destinationFolderEntity;
            if (folderEntity == null)
            {
                FolderManager folderManager = FolderManager.GetInstance();
                folderEntity = folderManager.GetDefaultFolder();
            }

            var noteEntity = new NoteEntity(SerializableEntity.GenerateId())
            {
                FolderId = folderEntity.Id,
                EditedDevice = DeviceHelper.GetMachineName()
            };
            
            foreach (var name in names)
            {
                var textFile = Path.Combine(bundle, name);
                
                if (File.Exists(textFile))
                {
                    // If neither text file exists, Text keeps whatever the new note starts with.
                    noteEntity.Text = TextGenerator.Get(textFile);
                }
            }
            
            var assetsDirectory = Path.Combine(bundle, "assets");
            
            if (Directory.Exists(assetsDirectory))
            {
                foreach (var file in Directory.GetFiles(assetsDirectory))
                {
                    // The asset directory is looked up from the note, so the note with its new id
                    // is built before any file is copied; a copy that leaves no file is not
                    // listed.
                    var dest = Path.Combine(DirectoryHelper.GetAssets(noteEntity), Path.GetFileName(file));
                    AlvoLio.Helper.IO.Copy(file, dest);

                    if (File.Exists(dest))
                    {
                        AttachmentHelper.AppendAttachment(noteEntity, dest);
                    }
                }
            }
            
            noteEntity.Text = MarkdownBuilder.Parse(noteEntity, noteEntity.Text);
            NoteManager.GetInstance().Add(noteEntity);

            TextBundleWrapper.Generate(noteEntity);
        }

        public void ImportBear(string path, string json)
        {
        }
    }
}
