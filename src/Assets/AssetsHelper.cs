/*
 * Reads an embedded resource named by the assembly name plus ".Assets." and the given name,
 * returning its whole text, or an empty string after logging any failure.
 */
namespace AlvoLio.Assets {
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using AlvoLio.Debug;
    using AlvoLio.Localization;

    public class AssetsHelper {
        public static string GetAsText(string name) {

            var resourceName = Assembly.GetExecutingAssembly().GetName().Name + ".Assets." + name;

            try {
                // Assuming embedding as "Resource"
                using (var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName)) {
                    // Encoding is detected from a byte-order mark; a resource that isn't found
                    // gives a null stream, so this constructor throws into the catch below.
                    var reader = new StreamReader(stream, true);

                    return reader.ReadToEnd();
                }
            }
            catch (Exception exception) {
                Logs.Print(exception);
            }

            return string.Empty;
        }
    }
}
