/*
 * Produces file names from text, random tokens or timestamps, takes names from URLs and picks a
 * path that does not collide with an existing file. The generators treat the dot differently:
 * GenerateRandomFileName and Generate add a missing leading dot, GenerateFileName appends the
 * extension as given, and CreateRandomFileName always inserts one.
 */
using System;
using System.IO;
using System.Text;

namespace AlvoLio.Helper
{
    public class NameHelper
    {
        /// <summary>
        /// Keeps only the first line and at most 100 characters, so "Shopping\r\nmilk" with ".txt"
        /// becomes "Shopping.txt". Text that begins with a newline is not cut, because IndexOf
        /// returns 0 and the check needs more than 0.
        /// </summary>
        public static string GenerateFileName(string text, string extension)
        {
            if (string.IsNullOrWhiteSpace(text)) return GenerateRandomFileName(extension);
            var index = text.IndexOf(Environment.NewLine);
            if (index > 0) text = text.Substring(0, index);
            if (text.Length > 100) text = text.Substring(0, 100);
            return string.Format("{0}{1}", text, extension);
        }

        /// <summary>
        /// Path.GetRandomFileName returns an 8.3 name; dropping its dot leaves 11 random
        /// characters.
        /// </summary>
        public static string GenerateRandomFileName(string extension)
        {
            return Path.GetRandomFileName().Replace(".", "") + (string.IsNullOrWhiteSpace(extension)
                ? string.Empty
                : extension.StartsWith(".")
                    ? extension
                    : "." + extension);
        }

        public static string CreateRandomFileName(string extension)
        {
            return string.Join(".", Path.GetFileNameWithoutExtension(Path.GetRandomFileName()), extension);
        }

        /// <summary>
        /// Uses the current Unix time in milliseconds as lowercase hex, so 255 ms would give "ff".
        /// Two calls in the same millisecond give the same name.
        /// </summary>
        public static string Generate(string extension)
        {
            var timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            var stringBuilder = new StringBuilder(timestamp.ToString("x"));
            if (!string.IsNullOrWhiteSpace(extension))
            {
                if (extension.StartsWith("."))
                    stringBuilder.Append(extension);
                else
                    stringBuilder.Append(".").Append(extension);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Falls back to a random name unless the URL contains a dot, parses as absolute and its
        /// path ends in a file segment. AbsolutePath leaves out the query, so a path ending
        /// "/b.png" followed by "?x=1" yields "b.png".
        /// </summary>
        public static string GuessNameFromUrl(string url, string extension)
        {
            return !string.IsNullOrWhiteSpace(url) && url.Contains(".") && Uri.TryCreate(url, UriKind.Absolute, out var uri) && !string.IsNullOrWhiteSpace(Path.GetFileName(uri.AbsolutePath))
                ? Path.GetFileName(uri.AbsolutePath)
                : GenerateRandomFileName(extension);
        }
        
        /// <summary>
        /// Paths over 259 characters keep only the last 20 characters of the file name. Parentheses
        /// are then stripped, and a counter goes before the extension until no file exists: with
        /// "a.txt" and "a1.txt" present, the result is "a2.txt".
        /// </summary>
        public static string CheckDuplicates(string path)
        {
            var increment = 0;
            var name = Path.GetFileName(path);
            if (path.Length > 259)
            {
                name = name.Substring(name.Length - (name.Length > 20 ? 20 : name.Length));
                path = Path.Combine(Path.GetDirectoryName(path), name);
            }
            if (name.Contains("(") || name.Contains(")"))
            {
                name = name.Replace("(", "").Replace(")", "");
                path = Path.Combine(Path.GetDirectoryName(path), name);
            }
            name = Path.GetFileNameWithoutExtension(path);
            var info = new FileInfo(path);
            while (info.Exists)
                info = new FileInfo(Path.Combine(info.DirectoryName, $"{name}{++increment}{info.Extension}"));
            return info.FullName;
        }
    }
}
