/*
 * Static helpers that write, append and read text files; they log any I/O exception instead of
 * passing it to the caller. Reads that fail return an empty string.
 */
using AlvoLio.Debug;
using System;
using System.IO;
using System.Text;
using Ude;

namespace AlvoLio.Export
{
    public class TextGenerator
    {
        #region Method Region
        /// <summary>
        /// Does nothing for a blank destination or blank text, yet returns destination in every
        /// case, so callers cannot tell a skipped or failed write from success.
        /// </summary>
        public static string Create(string destination, string text)
        {
            if (!string.IsNullOrWhiteSpace(destination) && !string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    // Encoding.UTF8 emits a byte order mark, so the file starts with one, and any
                    // existing content is overwritten.
                    File.WriteAllText(destination, text, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    Logs.Print(ex);
                }
            }
            return destination;
        }
        public static void Append(string destination, string text)
        {
            if (!string.IsNullOrWhiteSpace(destination) && !string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    // AppendText creates the file if it is missing and writes UTF-8; WriteLine
                    // adds a line break after each text.
                    using (StreamWriter writer = File.AppendText(destination))
                    {
                        writer.WriteLine(text);
                    }
                }
                catch (Exception ex)
                {
                    Logs.Print(ex);
                }
            }
        }
        public static string Get(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    return File.ReadAllText(path);
                }
                catch (Exception ex)
                {
                    Logs.Print(ex);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Reads the file twice: once so the Ude detector can guess the charset, then again to
        /// decode it with that guess.
        /// </summary>
        public static string GetWithCharsetDetector(string path)
        {
            try
            {
                Encoding encoding;
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    CharsetDetector charsetDetector = new CharsetDetector();
                    charsetDetector.Feed(fileStream);
                    charsetDetector.DataEnd();

                    try
                    {
                        // When the detector finds nothing, Charset is null and GetEncoding throws,
                        // so the system default encoding is used instead.
                        encoding = Encoding.GetEncoding(charsetDetector.Charset);
                    }
                    catch (Exception)
                    {
                        encoding = Encoding.Default;
                    }
                }
                // FileShare.ReadWrite lets this open a file another process still holds open for
                // writing. The StreamReader still honours a byte order mark over the detected
                // encoding.
                using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
            return string.Empty;
        }
        #endregion Method Region
    }
}
