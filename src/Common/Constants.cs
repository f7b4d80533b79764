/*
 * Application-wide settings: the list separator, display names of the supported drive services,
 * the file selection limit, a version string and a revision number read from the assembly.
 */
using System.Reflection;

namespace AlvoLio.Common
{
    public class Constants
    {
        public static readonly string Separator = ";";

        public static readonly string GoogleDrive = "Google Drive";

        public static readonly string Dropbox = "Dropbox";

        public static readonly string OneDrive = "OneDrive";

        public static readonly int MaximumNumberOfSelectFiles = 128;

        public static readonly string Version = "2.2.5";

        public static string Revision
        {
            get
            {
                try
                {
                    return Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".", string.Empty);
                }
                catch
                {
                    return "1000";
                }
            }
        }
    }
}
