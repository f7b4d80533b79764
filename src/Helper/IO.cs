/*
 * Thin file-writing and copying wrappers that log failures through Logs.Print and return the
 * destination path whether or not the write succeeded, so the return value does not signal
 * success. The Stream overload of Save can still throw when its file cannot be created.
 */
using System;
using System.IO;
using AlvoLio.Debug;

namespace AlvoLio.Helper
{
    public class IO
    {
        public static string Write(string text, string destination)
        {
            try
            {
                File.WriteAllText(destination, text);
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }

            return destination;
        }

        /// <summary>
        /// Overwrites an existing destination; the three-argument overload lets the caller choose.
        /// </summary>
        public static string Copy(string source, string destination)
        {
            try
            {
                File.Copy(source, destination, true);
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }

            return destination;
        }

        public static string Copy(string source, string destination, bool overwrite)
        {
            try
            {
                File.Copy(source, destination, overwrite);
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }

            return destination;
        }

        /// <summary>
        /// ToArray copies the whole buffer, whatever the stream's Position is.
        /// </summary>
        public static string Save(MemoryStream ms, string destination)
        {
            try
            {
                File.WriteAllBytes(destination, ms.ToArray());
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }

            return destination;
        }

        /// <summary>
        /// The FileStream is created outside the try, so a destination that cannot be created
        /// throws to the caller; only the copy is guarded. Copying starts at the source stream's
        /// current position.
        /// </summary>
        public static string Save(Stream stream, string destination)
        {
            using (var fileStream = new FileStream(destination, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    stream.CopyTo(fileStream);
                }
                catch (Exception exception)
                {
                    Logs.Print(exception);
                }
            }

            return destination;
        }
    }
}
