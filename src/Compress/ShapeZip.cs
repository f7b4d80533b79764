/*
 * Wraps System.IO.Compression to extract archives, zip a single file or directory, zip a flat list
 * of files, and build a backup archive whose entry names are relative to the notes directory. The
 * public methods log exceptions through Logs.Print instead of throwing and always return the
 * destination path, so the returned path does not prove an archive was written. Entry names are
 * encoded as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using AlvoLio.Debug;
using AlvoLio.Storage;

namespace AlvoLio.Compress
{
    public class ShapeZip
    {
        /// <summary>
        /// ExtractToDirectory throws when a file it would extract already exists; that failure,
        /// like any other, is only logged, and files extracted before it stay on disk.
        /// </summary>
        public string Unzip(string source, string destination)
        {
            try
            {
                ZipFile.ExtractToDirectory(source, destination, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }

            return destination;
        }

        /// <summary>
        /// Defaults includeBaseDirectory to true, so a zipped directory's own name becomes the
        /// top-level folder inside the archive.
        /// </summary>
        public string Zip(string source, string destination)
        {
            return Zip(source, destination, true);
        }

        public string Zip(string source, string destination, bool includeBaseDirectory)
        {

            // An existing archive is removed first because both CreateFromDirectory and
            // ZipFile.Open in Create mode fail when the destination already exists; if the delete
            // fails, the later creation fails too and both errors are logged.
            if (File.Exists(destination))
            {
                try
                {
                    File.Delete(destination);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            try
            {
                // The attributes decide between zipping a whole directory and a single file; a
                // source that does not exist throws here and is logged.
                FileAttributes attr = File.GetAttributes(source);
                if (attr.HasFlag(FileAttributes.Directory))
                {
                    ZipFile.CreateFromDirectory(source, destination, CompressionLevel.Optimal, includeBaseDirectory, Encoding.UTF8);
                }
                else
                {
                    using (var archive = ZipFile.Open(destination, ZipArchiveMode.Create, Encoding.UTF8))
                    {
                        archive.CreateEntryFromFile(source, Path.GetFileName(source), CompressionLevel.Optimal);
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }

            return destination;
        }

        /// <summary>
        /// Writes a flat archive whose entries are named by file name only, so sources with the
        /// same name in different folders become duplicate entry names. Sources with no file-name
        /// part are skipped. FileMode.Create overwrites an existing destination, and a blank
        /// destination writes nothing.
        /// </summary>
        public string Zip(List<string> list, string destination)
        {
            if (!string.IsNullOrWhiteSpace(destination))
            {
                try
                {
                    using (var stream = new FileStream(destination, FileMode.Create))
                    {
                        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true, Encoding.UTF8))
                        {
                            foreach (string source in list)
                            {
                                string fileName = Path.GetFileName(source);
                                if (!string.IsNullOrWhiteSpace(fileName))
                                {
                                    var entry = archive.CreateEntry(fileName);

                                    using (Stream entryStream = entry.Open())
                                    {
                                        using (BinaryWriter bw = new BinaryWriter(entryStream))
                                        {
                                            try
                                            {
                                                // The entry is created before the file is read, so a
                                                // file that cannot be read leaves an empty entry in
                                                // the archive.
                                                bw.Write(File.ReadAllBytes(source));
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
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            return destination;
        }

        /// <summary>
        /// Adds one path, recursing into directories. The entry name is the path with the root text
        /// removed, backslashes turned into forward slashes, and the leading slash trimmed; for
        /// example, root C:\n\notes and path C:\n\notes\a\b.md give "a/b.md". Files of a directory
        /// are added before its subdirectories.
        /// </summary>
        private void Zip(ZipArchive zipArchive, string root, string path)
        {
            string entryName = path.Replace(root, string.Empty).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            entryName = entryName.TrimStart(Path.AltDirectorySeparatorChar);

            try
            {
                FileAttributes attr = File.GetAttributes(path);
                if (attr.HasFlag(FileAttributes.Directory))
                {
                    // A name ending in "/" marks a directory entry in the zip format, so empty
                    // folders are kept in the archive.
                    zipArchive.CreateEntry(entryName.Insert(entryName.Length, "" + Path.AltDirectorySeparatorChar));
                    foreach (var child in Directory.GetFiles(path, "*", SearchOption.TopDirectoryOnly).Concat(Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly)).ToArray())
                    {
                        this.Zip(zipArchive, root, child);
                    }
                }
                else
                {
                    var entry = zipArchive.CreateEntry(entryName);

                    using (Stream entryStream = entry.Open())
                    {
                        using (BinaryWriter bw = new BinaryWriter(entryStream))
                        {
                            try
                            {
                                byte[] buffer = File.ReadAllBytes(path);
                                bw.Write(buffer);
                            }
                            catch (Exception e)
                            {
                                Logs.Print(e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// Entry names are made relative to the notes directory from DirectoryHelper, so each path,
        /// whether a single file or a bundle directory, keeps its layout below that directory. An
        /// empty list still produces a valid archive with no entries, while a blank destination
        /// writes nothing.
        /// </summary>
        public string Backup(List<string> list, string destination)
        {
            if (!string.IsNullOrWhiteSpace(destination))
            {
                string directory = DirectoryHelper.GetDirectory(DirectoryHelper.NameNotes);
                try
                {
                    using (var stream = new FileStream(destination, FileMode.Create))
                    {
                        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, false, Encoding.UTF8))
                        {
                            foreach (string path in list)
                            {
                                Zip(archive, directory, path);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            return destination;
        }
    }
}
