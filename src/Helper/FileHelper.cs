/*
 * File-system helpers for detecting images by extension, deleting, MD5 content hashing, converting
 * path separators and formatting sizes for people to read. Most operations log exceptions through
 * Logs.Print instead of throwing. ComputeHash does not, and lets I/O errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using MimeMapping;
using AlvoLio.Debug;
using AlvoLio.Localization;

namespace AlvoLio.Helper
{
    public class FileHelper
    {
        /// <summary>
        /// Entries are uppercase with a leading dot.
        /// </summary>
        public static readonly List<string> ImageExtensions = new() { ".JPG", ".JPE", ".JPEG", ".BMP", ".GIF", ".PNG" };

        /// <summary>
        /// Decides by the MIME type MimeMapping assigns to the path's extension, so the file is
        /// never opened and need not exist.
        /// </summary>
        public static bool IsImage(string path)
        {
            return MimeUtility.GetMimeMapping(path).StartsWith("image/", StringComparison.OrdinalIgnoreCase);
        }

        public static void DeleteDirectory(string path)
        {
            try
            {
                var info = new DirectoryInfo(path);
                info.Delete(true);
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }
        }

        /// <summary>
        /// Reads the attributes first so a folder is removed recursively and a file directly. A
        /// missing path makes GetAttributes throw, which is only logged.
        /// </summary>
        public static void Delete(string path)
        {
            try
            {
                var attribute = File.GetAttributes(path);
                if (attribute.HasFlag(FileAttributes.Directory))
                    Directory.Delete(path, true);
                else
                    File.Delete(path);
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }
        }

        /// <summary>
        /// Returns 32 lowercase hex digits, with the dashes from BitConverter removed. Failures to
        /// open or read the file propagate.
        /// </summary>
        public static string ComputeHash(string path)
        {
            using var md5 = MD5.Create();
            using var stream = File.OpenRead(path);
            var bytes = md5.ComputeHash(stream);
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }

        public static string ReplaceToUnixSeparators(string path)
        {
            return path.Replace(@"\", @"/");
        }
        
        public static string FormatSize(string path)
        {
            if (File.Exists(path))
            {
                var info = new FileInfo(path);
                return FormatSize(info.Length);
            }
            return Languages.FileDoesNotExist;
        }

        /// <summary>
        /// Thresholds are strict and units are powers of 1024: 1536 gives "1.5 KB", exactly 1024
        /// stays "1024 Bytes", and 1048576 gives "1024 KB". Numbers use the current culture's
        /// format.
        /// </summary>
        public static string FormatSize(double size)
        {
            if (size > 1073741824) return string.Format("{0} GB", Math.Round(size / 1073741824.0, 2));
            if (size > 1048576) return string.Format("{0} MB", Math.Round(size / 1048576.0, 2));
            return size > 1024 ? string.Format("{0} KB", Math.Round(size / 1024.0, 2)) : string.Format("{0} Bytes", size);
        }
    }
}
