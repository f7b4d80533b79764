/*
 * Works with two separate configuration locations. The constructor opens the executable's own
 * configuration file and logs its path. The static methods use config.json in the per-user,
 * per-assembly isolated store: Set recreates that file with one timestamped line, and Get reads it
 * back whole into a local string when it exists.
 */
using AlvoLio.Debug;
using System.Configuration;
using System.IO;
using System.IO.IsolatedStorage;

namespace AlvoLio.Storage
{

    public class ConfigurationHelper
    {

        public ConfigurationHelper()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            Logs.Print("Configuration file path is " + config.FilePath);
        }

        public static void Get()
        {
            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();
            string json;
            if (store.FileExists("config.json"))
            {
                using (IsolatedStorageFileStream stream = store.OpenFile("config.json", FileMode.Open))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        json = reader.ReadToEnd();
                    }
                }
            }
        }

        public static void Set()
        {
            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();
            // FileMode.Create replaces any existing config.json, so after each call the file holds
            // only the line written here.
            IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream("config.json", FileMode.Create, store);
            StreamWriter writer = new StreamWriter(isoStream);
            writer.WriteLine(" : (Stored at : " + System.DateTime.Now.ToLongTimeString() + ")");

            writer.Flush();
            writer.Close();
        }

    }

}
