// Stand-in for the Windows Runtime (Microsoft.Windows.SDK.Contracts is not served here):
// Windows.Storage.ApplicationData as Storage/LocalSettings calls it. The local settings are kept
// in a file under the user's local application data, written again at each change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        private static readonly Lazy<ApplicationData> current = new Lazy<ApplicationData>(() => new ApplicationData());

        private ApplicationData()
        {
            LocalSettings = new ApplicationDataContainer(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlvoLio", "Settings", "settings.xml"));
        }

        public static ApplicationData Current => current.Value;

        public ApplicationDataContainer LocalSettings { get; }
    }

    public sealed class ApplicationDataContainer
    {
        internal ApplicationDataContainer(string path)
        {
            Values = new ApplicationDataContainerSettings(path);
        }

        public ApplicationDataContainerSettings Values { get; }
    }

    public sealed class ApplicationDataContainerSettings : IEnumerable<KeyValuePair<string, object>>
    {
        private static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        private readonly string path;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal ApplicationDataContainerSettings(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                using (var stream = File.OpenRead(path))
                {
                    values = (Dictionary<string, object>)serializer.ReadObject(stream);
                }
            }
        }

        public object this[string key]
        {
            set
            {
                // Any value the DataContractSerializer can write is kept, with no check on its
                // type or size; Windows takes only its runtime's basic and composite values and
                // refuses a setting over 8 KB.
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = File.Create(path))
                {
                    serializer.WriteObject(stream, values);
                }
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
