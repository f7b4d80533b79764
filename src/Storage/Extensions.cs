/*
 * Holds file-extension constants, each already carrying its leading dot, and two helpers that
 * append an extension to a name. It also has a check that reads the first bytes of a file to tell
 * whether they begin with a known image signature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlvoLio.Storage
{
    public static class Extensions
    {

        public readonly static string TEXT_PACK = ".textpack";
        public readonly static string TEXT_BUNDLE = ".textbundle";
        public readonly static string ELECTRONIC_PUBLICATION = ".epub";
        public readonly static string DELETED = ".deleted";
        public readonly static string BEAR_BACKUP = ".bearbk";
        public readonly static string BEAR_NOTE = ".bearnote";
        public readonly static string MD = ".md";
        public readonly static string MARKDOWN = ".markdown";
        public readonly static string TEXT = ".txt";
        public readonly static string HTML = ".html";
        public readonly static string JPEG = ".jpeg";
        public readonly static string ZIP = ".zip";
        public readonly static string PDF = ".pdf";

        /// <summary>
        /// Plain concatenation with no dot handling, so the extension must already start with its
        /// dot, as the constants above do.
        /// </summary>
        public static string Combine(this string name, string extension)
        {
            return name + extension;
        }

        /// <summary>
        /// Reads at most eight bytes as two-digit uppercase hex. After each read it compares the
        /// bytes so far with the start of every signature list and returns true on the first match.
        /// A file starting 42 4D matches BITMAP on the second read, while a shorter prefix never
        /// matches because Take yields fewer items than the list. Past the end of the file,
        /// ReadByte gives -1, which formats as "FFFFFFFF" and matches no entry.
        /// </summary>
        public static bool IsImage(string fileName)
        {

            // 1. JPEG(FF D8 FF DB)
            // 2. BITMAP(42 4D)
            // 3. GIF(47 49 46)
            // 4. PNG(89 50 4E 47 0D 0A 1A 0A)

            using (Stream stream = File.OpenRead(fileName))
            {

                List<string> JPEG = new List<string>() { "FF", "D8" };
                List<string> BITMAP = new List<string> { "42", "4D" };
                List<string> GIF = new List<string> { "47", "49", "46" };
                List<string> PNG = new List<string> { "89", "50", "4E", "47", "0D", "0A", "1A", "0A" };

                List<List<string>> images = new List<List<string>>() { JPEG, BITMAP, GIF, PNG };

                List<string> bytesIterated = new List<string>();

                for (int i = 0; i < 8; i++)
                {

                    string hex = stream.ReadByte().ToString("X2");

                    bytesIterated.Add(hex);

                    bool isImage = images.Any(image =>
                    {
                        return bytesIterated.Take(image.Count).SequenceEqual(image);
                    });

                    if (isImage)
                    {
                        return true;
                    }

                }

                return false;
            }
        }

        /// <summary>
        /// A null, empty or whitespace extension returns name unchanged. Otherwise a dot is
        /// inserted only when the extension lacks one, so ("notes", "md") and ("notes", ".md") both
        /// give "notes.md".
        /// </summary>
        public static string AddExtension(string name, string extension)
        {

            if (string.IsNullOrWhiteSpace(extension))
            {
                return name;
            }
            else
            {

                if (extension.StartsWith("."))
                {
                    return name + extension;
                }
                else
                {
                    return name + "." + extension;
                }
            }

        }


    }

}
