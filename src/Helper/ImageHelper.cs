/*
 * Logs every manifest resource name of the executing assembly, each prefixed with "->", and
 * returns an empty string for any name.
 */
using System.IO;
using System.Reflection;
using AlvoLio.Debug;

namespace AlvoLio.Helper
{
    public class ImageHelper
    {
        public static string GetBase64Svg(string name)
        {
            foreach (var value in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                Logs.Print("->" + value);
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources/Icons",
                name);
            return string.Empty;
        }
    }
}
