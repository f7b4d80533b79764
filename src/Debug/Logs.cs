using AlvoLio.Storage;
using System;
using System.IO;

namespace AlvoLio.Debug
{
    /// <summary>
    /// Writes messages and exceptions to a daily file in the workspace's Logs folder.
    /// </summary>
    public class Logs
    {
        private static readonly object locker = new object();

        [ThreadStatic]
        private static bool writing;

        private Logs()
        {
        }

        public static void Print(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
            Write(message);
        }

        public static void Print(Exception exception)
        {
            Print(exception?.ToString());
        }

        /// <summary>
        /// Keeps an exception that ends the program.
        /// </summary>
        public static void Save(Exception exception)
        {
            Write("FATAL " + exception);
        }

        private static void Write(string message)
        {
            // GetWorkspace logs when it fails, which must not come back here.
            if (writing)
                return;

            writing = true;
            try
            {
                // Not through DirectoryHelper.GetDirectory, which logs itself.
                var folder = Path.Combine(DirectoryHelper.GetWorkspace(), DirectoryHelper.NameLogs);
                Directory.CreateDirectory(folder);
                lock (locker)
                {
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), DateTime.Now.ToString("HH:mm:ss.fff ") + message + Environment.NewLine);
                }
            }
            catch
            {
            }
            finally
            {
                writing = false;
            }
        }
    }
}
