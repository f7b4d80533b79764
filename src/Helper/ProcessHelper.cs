using System;
using System.Diagnostics;
using AlvoLio.Debug;

namespace AlvoLio.Helper
{
    /// <summary>
    /// Hands links, files and folders to the program the shell associates with them.
    /// </summary>
    public class ProcessHelper
    {
        public static void Open(string url)
        {
            Start(url);
        }

        public static void Open(Uri uri)
        {
            Start(uri.AbsoluteUri);
        }

        public static void Start(string path)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }
        }
    }
}
