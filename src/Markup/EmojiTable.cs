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
            keywords = new ConcurrentDictionary<string, string>();

            try
            {
                using (var stream = Assembly.GetCallingAssembly().GetManifestResourceStream(manifestFilename))
                {
                    StreamReader reader = new StreamReader(stream, true);
                    string line;
                    
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] columns = line.Split('\t');
                        keywords[columns[1]] = columns[0];
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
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
