/*
 * Maps keywords to emoji strings read from a tab-separated embedded resource. TryGet loads the
 * table on first use; a failed load still publishes an empty table, so later calls find it
 * non-null and do not retry.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using AlvoLio.Debug;

namespace AlvoLio.Markup
{
    public class EmojiTable
    {
        static ConcurrentDictionary<string, string> keywords;

        private EmojiTable()
        {
            LoadEmojis();
        }

        private static void LoadEmojis()
        {
            var manifestFilename = Assembly.GetExecutingAssembly().GetName().Name + ".Assets.Emojis.md";
            // The table is filled before it is published, so another thread never reads it half full.
            var table = new ConcurrentDictionary<string, string>();

            try
            {
                using (var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(manifestFilename))
                {
                    StreamReader reader = new StreamReader(stream, true);
                    string line;
                    
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] columns = line.Split('\t');
                        // Column 1 is the key and column 0 the value, so a repeated keyword keeps
                        // the last line's emoji; a line without a tab throws, which ends the read
                        // but keeps the entries already added.
                        table[columns[1]] = columns[0];
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            keywords = table;
        }

        public static bool TryGet(string keyword, out string emoji)
        {
            if (keywords == null)
            {
                LoadEmojis();
            }

            return keywords.TryGetValue(keyword, out emoji);
        }
    }
}
