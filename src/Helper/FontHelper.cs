/*
 * Lists the names of installed font families. The private constructor leaves only the static
 * method, and each call enumerates a new InstalledFontCollection.
 */
using System.Collections.Generic;
using System.Drawing.Text;

namespace AlvoLio.Helper
{
    public class FontHelper
    {
        private FontHelper()
        {
        }

        public static List<string> ListFontFamilies()
        {
            var results = new List<string>();
            var fontCollection = new InstalledFontCollection();
            foreach (var family in fontCollection.Families) results.Add(family.Name);
            return results;
        }
    }
}
