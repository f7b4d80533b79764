/*
 * Manages the files attached to notes. Each note's files live in its assets folder from
 * DirectoryHelper.GetAssets, and the note's Attachments string lists their file names joined by
 * Constants.Separator, which char.Parse requires to be one character long. Readers split that
 * string and resolve each name against the folder, dropping names whose files are gone. Writers
 * copy or encode files into the folder; a file is listed only after AppendAttachment or
 * PrependAttachment adds its name. DeleteUnusedAttachments prunes the folder against a list of
 * kept full paths.
 */
using AlvoLio.Common;
using AlvoLio.Compress;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace AlvoLio
{
    public class AttachmentHelper
    {
        /// <summary>
        /// Returns a map from each copied source path to its new asset path. The map is sorted by
        /// source, not by input order. Directories are skipped, and a source whose copy fails is
        /// left out.
        /// </summary>
        public static SortedDictionary<string, string> Copy(NoteEntity noteEntity, string[] fileNames)
        {
            SortedDictionary<string, string> copies = new SortedDictionary<string, string>();
            string assets = DirectoryHelper.GetAssets(noteEntity);
            for (int i = 0; i < fileNames.Length; i++)
            {
                string source = fileNames[i];
                // GetAttributes throws for a path that does not exist, which ends the whole call
                // before any later files are copied.
                FileAttributes attributes = File.GetAttributes(source);
                if (!attributes.HasFlag(FileAttributes.Directory))
                {
                    string destFileName = Path.Combine(assets, Path.GetFileName(source));
                    destFileName = NameHelper.CheckDuplicates(destFileName);
                    try
                    {
                        File.Copy(source, destFileName);
                    }
                    catch (Exception ex)
                    {
                        Logs.Print(ex);
                    }
                    // Checking the target afterwards keeps a failed copy out of the result without
                    // rethrowing. Sources must be distinct, since a repeated key makes Add throw.
                    if (File.Exists(destFileName))
                    {
                        copies.Add(source, destFileName);
                    }
                }
            }
            return copies;
        }

        public static string GetAttachment(NoteEntity noteEntity, string name)
        {
            string path = Path.Combine(DirectoryHelper.GetAssets(noteEntity), name);
            if (!File.Exists(path))
            {
                // An empty string, not null, marks a missing file; File.Exists on it is false,
                // which the callers below rely on.
                return string.Empty;
            }
            return path;
        }

        public static List<string> GetAttachments(NoteEntity noteEntity)
        {
            List<string> list = new List<string>();
            string attachments = noteEntity.Attachments;
            if (!string.IsNullOrWhiteSpace(attachments))
            {
                string[] names = attachments.Split(char.Parse(Constants.Separator));
                foreach (string name in names)
                {
                    string attachment = GetAttachment(noteEntity, name);
                    if (File.Exists(attachment))
                    {
                        list.Add(attachment);
                    }
                }
            }
            return list;
        }

        public static int GetCount(NoteEntity noteEntity)
        {
            // Counts the names in the string without checking files, so missing files and empty
            // segments count too. Two names joined by the separator give 2, and a doubled
            // separator between them gives 3.
            string attachments = noteEntity.Attachments;
            if (!string.IsNullOrWhiteSpace(attachments))
            {
                string[] names = attachments.Split(char.Parse(Constants.Separator));
                if (names != null)
                {
                    return names.Length;
                }
                return 0;
            }
            return 0;
        }

        public static string GetFirstAttachment(NoteEntity noteEntity)
        {
            string attachments = noteEntity.Attachments;
            if (!string.IsNullOrWhiteSpace(attachments))
            {
                string[] names = attachments.Split(char.Parse(Constants.Separator));
                if (names.Length != 0)
                {
                    // Only the first listed name is tried; if its file is gone, the result is
                    // empty even when later attachments exist.
                    string attachment = GetAttachment(noteEntity, names[0]);
                    if (!File.Exists(attachment))
                    {
                        return string.Empty;
                    }
                    return attachment;
                }
            }
            return string.Empty;
        }

        public static string ExportAttachments(string destination)
        {
            QueryManager queryManager = new QueryManager();
            // Gathers every note's existing attachments into one zip at destination. With no notes
            // nothing is written, yet the destination is still returned.
            List<NoteEntity> notes = queryManager.List();
            if (notes.Count > 0)
            {
                List<string> paths = new List<string>();
                foreach (NoteEntity item in notes)
                {
                    string attachments = item.Attachments;
                    if (!string.IsNullOrWhiteSpace(attachments))
                    {
                        string[] names = attachments.Split(char.Parse(Constants.Separator));
                        foreach (string name in names)
                        {
                            string attachment = GetAttachment(item, name);
                            if (File.Exists(attachment))
                            {
                                paths.Add(attachment);
                            }
                        }
                    }
                }
                ShapeZip shapeZip = new ShapeZip();
                shapeZip.Zip(paths, destination);
            }
            return destination;
        }

        public static void Copy(NoteEntity sourceEntity, NoteEntity destinationEntity)
        {
            string assets = DirectoryHelper.GetAssets(sourceEntity);
            // Copies every file in the source folder under the same names, whether it is listed or
            // not. Unlike CopyToAssets, no duplicate name check is made.
            string[] files = Directory.GetFiles(assets);
            foreach (string file in files)
            {
                string to = Path.Combine(DirectoryHelper.GetAssets(destinationEntity), Path.GetFileName(file));
                IO.Copy(file, to);
            }
        }

        public static void Copy(NoteEntity noteEntity, string destination)
        {
            string assets = DirectoryHelper.GetAssets(noteEntity);
            // Copies every asset file, listed or not, into a plain folder and keeps the file
            // names.
            string[] files = Directory.GetFiles(assets);
            foreach (string file in files)
            {
                string target = Path.Combine(destination, Path.GetFileName(file));
                IO.Copy(file, target);
            }
        }

        public static string CopyToAssets(string source, NoteEntity noteEntity)
        {
            // Returns whatever IO.Copy returns for the checked target path.
            string destination = NameHelper.CheckDuplicates(Path.Combine(DirectoryHelper.GetAssets(noteEntity), Path.GetFileName(source)));
            return IO.Copy(source, destination);
        }

        public static string Save(NoteEntity noteEntity, BitmapSource bitmapSource)
        {
            // The image gets a random name in the note's assets and is encoded at quality 95 of
            // 100; FileMode.Create overwrites a file with the same name. Attachments is not
            // changed, so callers add the returned path themselves.
            string filename = NameHelper.GenerateRandomFileName("jpeg");
            string assets = DirectoryHelper.GetAssets(noteEntity);
            string path = Path.Combine(assets, filename);
            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            {
                JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
                jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                jpegBitmapEncoder.QualityLevel = 95;
                jpegBitmapEncoder.Save(fileStream);
                fileStream.Flush();
            }
            return path;
        }

        public static void DeleteUnusedAttachments(NoteEntity noteEntity, List<string> list)
        {
            string assets = DirectoryHelper.GetAssets(noteEntity);
            string[] files = Directory.GetFiles(assets);
            foreach (string file in files)
            {
                // The kept list must hold full paths exactly as Directory.GetFiles returns them,
                // because Contains compares strings exactly. Passing bare names, such as the
                // output of ConvertToNames, would delete every file. Failed deletes are ignored.
                if (!list.Contains(file))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public static void AppendAttachment(NoteEntity noteEntity, string path)
        {
            string fileName = Path.GetFileName(path);
            // Only the file name is stored, and existing names are not checked, so the same file
            // can be listed twice.
            if (string.IsNullOrWhiteSpace(noteEntity.Attachments))
            {
                noteEntity.Attachments = fileName;
            }
            else
            {
                noteEntity.Attachments = noteEntity.Attachments + Constants.Separator + fileName;
            }
        }

        public static void PrependAttachment(NoteEntity noteEntity, string path)
        {
            string fileName = Path.GetFileName(path);
            if (string.IsNullOrWhiteSpace(noteEntity.Attachments))
            {
                noteEntity.Attachments = fileName;
            }
            else
            {
                // Inserting at index 0 puts the new name first, which makes it the one
                // GetFirstAttachment returns.
                noteEntity.Attachments = noteEntity.Attachments.Insert(0, fileName + Constants.Separator);
            }
        }

        /// <summary>
        /// Turns full paths into bare names in the same order, the form the Attachments string
        /// uses.
        /// </summary>
        public static List<string> ConvertToNames(List<string> list)
        {
            List<string> names = new List<string>();
            foreach (string item in list)
            {
                names.Add(Path.GetFileName(item));
            }
            return names;
        }
    }
}
