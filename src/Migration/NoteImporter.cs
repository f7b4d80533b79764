/*
 * Brings outside content into the note store. ImportFile turns one markdown file into a new note,
 * copying linked local images into its assets and pointing the links there. ImportTextPack and
 * Restore unzip an archive into a fresh temporary directory, hand it to TextBundleImporter with
 * and without a target folder, and delete the directory afterwards.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using AlvoLio.Compress;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Export;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Storage;

namespace AlvoLio.Migration
{
    public class NoteImporter
    {
        public static void ImportFile(FolderEntity folderEntity, string path)
        {
            // A fresh id means importing the same file twice yields two notes; a missing file
            // still yields a note, with no text assigned.
            NoteEntity noteEntity = new NoteEntity(SerializableEntity.GenerateId())
            {
                FolderId = folderEntity.Id,
                EditedDevice = DeviceHelper.GetMachineName()
            };

            if (File.Exists(path) == true)
            {
                var text = TextGenerator.GetWithCharsetDetector(path);

                if (!string.IsNullOrWhiteSpace(text))
                {
                    // Matches markdown images of the form ![alt](source): group 2 is the alt text
                    // and group 3 the source between the parentheses, taken lazily so the first
                    // closing parenthesis ends it.
                    var pattern = @"([!]\[(.*?)\])\((.*?)\)";
                    var matches = Regex.Matches(text, pattern, RegexOptions.Compiled);
                    
                    if (matches != null && matches.Count > 0)
                    {
                        // Walking matches from last to first keeps earlier indexes valid while
                        // text is edited. In "![a](x.png) ![b](y.png)" the second source starts at
                        // 17; replacing "x.png" with "Assets/x.png" first would add 7 characters
                        // and move it to 24.
                        for (int i = matches.Count - 1; i >= 0; i--)
                        {
                            var match = matches[i];

                            if (match.Success)
                            {
                                var source = match.Groups[3].Value;

                                if (!string.IsNullOrWhiteSpace(source))
                                {
                                    // File.Exists resolves a relative source against the working
                                    // directory, so any source that exists as given lands here.
                                    var isAbsolutePath = File.Exists(source);

                                    if (isAbsolutePath)
                                    {
                                        var dest = AttachmentHelper.CopyToAssets(source, noteEntity);
                                        AttachmentHelper.PrependAttachment(noteEntity, dest);

                                        try
                                        {
                                            text = text.Remove(match.Groups[3].Index, match.Groups[3].Length);
                                            // Only the source is replaced, so the alt text stays
                                            // and the link points at the copy under Assets/.
                                            text = text.Insert(match.Groups[3].Index, "Assets/" + Path.GetFileName(dest));
                                        }
                                        catch (Exception e)
                                        {
                                            Logs.Print(e);
                                        }
                                    }
                                    else if (!source.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Together with the check above, sources starting with
                                        // http or ftp in any case are left untouched; other ones
                                        // are looked up next to the markdown file.
                                        if (!source.StartsWith("ftp", StringComparison.OrdinalIgnoreCase))
                                        {
                                            var file = Path.Combine(Path.GetDirectoryName(path), source);
                                            
                                            if (File.Exists(file))
                                            {
                                                var dest = AttachmentHelper.CopyToAssets(file, noteEntity);
                                                AttachmentHelper.PrependAttachment(noteEntity, dest);

                                                try
                                                {
                                                    text = text.Remove(match.Groups[3].Index, match.Groups[3].Length);
                                                    text = text.Insert(match.Groups[3].Index, "Assets/" + Path.GetFileName(dest));
                                                }
                                                catch (Exception e)
                                                {
                                                    Logs.Print(e);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                noteEntity.Text = text;
            }

            // The note is added before its bundle is generated, and only after all link rewriting
            // has finished.
            NoteManager.GetInstance().Add(noteEntity);
            TextBundleWrapper.Generate(noteEntity);
        }

        public static FolderEntity ImportTextPack(FolderEntity folderEntity, string textPack)
        {
            var temp = DirectoryHelper.GetRandom();

            try
            {
                ShapeZip zip = new ShapeZip();
                zip.Unzip(textPack, temp);

                TextBundleImporter importer = new TextBundleImporter
                {
                    DestinationFolderEntity = folderEntity
                };
                
                importer.Parse(temp);
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            finally
            {
                // Deletion runs even when unzipping or parsing failed, so the temporary copy does
                // not outlive the call.
                Directory.Delete(temp, true);
            }

            return folderEntity;
        }
        
        public static void Restore(string textPack)
        {
            var temp = DirectoryHelper.GetRandom();

            try
            {
                ShapeZip zip = new ShapeZip();
                zip.Unzip(textPack, temp);

                // With no destination folder, bundles carrying this app's own creator identifiers
                // keep their stored ids, folders and categories.
                TextBundleImporter importer = new TextBundleImporter();
                importer.Parse(temp);
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            finally
            {
                Directory.Delete(temp, true);
            }
        }
    }
}
