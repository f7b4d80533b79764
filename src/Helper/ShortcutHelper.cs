/*
 * Returns the given link path unchanged, whether or not it exists.
 */
using System.IO;

namespace AlvoLio.Helper
{
    public class ShortcutHelper
    {
        public static string GetPath(string link)
        {
            File.Exists(link);
            return link;
        }
    }
}
