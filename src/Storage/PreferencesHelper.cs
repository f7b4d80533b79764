/*
 * Keeps typed preferences in the WPF Application.Current.Properties dictionary and persists them
 * to Preferences.json in the user's domain-scoped isolated store. Getters return the supplied
 * default when a key is absent and otherwise parse the stored value's string form; setters add or
 * overwrite the raw typed value. Save writes every entry as a "key, value" line and encrypts the
 * whole text with TextHelper and Key. Restore decrypts it and puts each value back as a string.
 * Because values come back as strings after a restore, every getter parses through ToString.
 */
using AlvoLio.Helper;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;

namespace AlvoLio.Storage
{
    public class PreferencesHelper
    {

        #region "Overrides"

        /// <summary>
        /// File name shared by Save and Restore inside the isolated store.
        /// </summary>
        private static readonly string Preferences = "Preferences.json";

        #endregion

        #region "Preferences"

        /// <summary>
        /// Save and Restore both pass this same value to TextHelper, so a file written with it is
        /// read back with it.
        /// </summary>
        private static readonly string Key = "PREFERENCES_KEY_PLACEHOLDER";

        private PreferencesHelper()
        {
        }

        /// <summary>
        /// The second argument is the default, returned when key is missing. A stored non-string
        /// value comes back through its ToString.
        /// </summary>
        public static string GetString(string key, string value)
        {
            if (!Application.Current.Properties.Contains(key))
            {
                return value;
            }
            else
            {
                return Application.Current.Properties[key].ToString();
            }
        }

        /// <summary>
        /// Overwrites an existing key in place and adds a new one otherwise. The value is stored as
        /// given, not converted to text.
        /// </summary>
        public static void PutString(string key, string value)
        {
            if (Application.Current.Properties.Contains(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }
        }

        /// <summary>
        /// Parsing goes through ToString and float.Parse, both of which use the current culture, so
        /// a value saved and restored under one culture round-trips. Stored text that is not a
        /// number throws FormatException instead of falling back to the default; the same holds for
        /// the other numeric getters.
        /// </summary>
        public static float GetFloat(string key, float value)
        {

            if (!Application.Current.Properties.Contains(key))
            {
                return value;
            }
            else
            {
                return float.Parse(Application.Current.Properties[key].ToString());
            }
        }

        public static void PutFloat(string key, float value)
        {
            if (Application.Current.Properties.Contains(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }
        }

        public static double GetDouble(string key, double value)
        {
            if (!Application.Current.Properties.Contains(key))
            {
                return value;
            }
            else
            {
                return double.Parse(Application.Current.Properties[key].ToString());
            }
        }

        public static void PutDouble(string key, double value)
        {
            if (Application.Current.Properties.Contains(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }
        }

        public static int GetInt(string key, int value)
        {

            if (!Application.Current.Properties.Contains(key))
            {
                return value;
            }
            else
            {
                return int.Parse(Application.Current.Properties[key].ToString());
            }
        }

        public static void PutInt(string key, int value)
        {
            if (Application.Current.Properties.Contains(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }
        }

        public static long GetLong(string key, long value)
        {
            if (!Application.Current.Properties.Contains(key))
            {
                return value;
            }
            else
            {
                return long.Parse(Application.Current.Properties[key].ToString());
            }
        }

        public static void PutLong(string key, long value)
        {
            if (Application.Current.Properties.Contains(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }
        }

        public static bool GetBool(string key, bool value)
        {

            if (!Application.Current.Properties.Contains(key))
            {
                return value;
            }
            else
            {
                // bool.Parse accepts "True" and "False" in any case, which is what bool.ToString
                // writes, so a PutBool value survives Save and Restore.
                return bool.Parse(Application.Current.Properties[key].ToString());
            }
        }

        public static void PutBool(string key, bool value)
        {
            if (Application.Current.Properties.Contains(key))
            {
                Application.Current.Properties[key] = value;
            }
            else
            {
                Application.Current.Properties.Add(key, value);
            }
        }

        /// <summary>
        /// Does nothing when the key is absent.
        /// </summary>
        public static void Remove(string key)
        {
            if (Application.Current.Properties.Contains(key))
            {
                Application.Current.Properties.Remove(key);
            }
        }

        /// <summary>
        /// Deletes any earlier file, then builds one "key, value" line per property. For example,
        /// key "Zoom" holding 1.5 gives "Zoom, 1.5". The joined text is encrypted as a single
        /// string.
        /// </summary>
        public static void Save()
        {

            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForDomain();

            if (store.FileExists(Preferences))
            {
                store.DeleteFile(Preferences);
            }

            StringBuilder stringBuilder = new StringBuilder();

            using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(Preferences, FileMode.Create, store))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {

                    writer.AutoFlush = true; // I put this because StreamWriter is said to have certain ways in which it delays writing.

                    // The format has no escaping. Restore splits each line at its first comma, so
                    // keys must not contain commas, and neither keys nor values may span lines.
                    foreach (string key in Application.Current.Properties.Keys)
                    {
                        stringBuilder.Append(string.Format("{0}, {1}", key, Application.Current.Properties[key]));
                        stringBuilder.AppendLine();
                    }

                    // With no properties nothing is written, and the newly created file stays
                    // empty.
                    if (stringBuilder.Length > 0)
                    {
                        writer.Write(TextHelper.Encrypt(stringBuilder.ToString(), Key));
                    }

                }
            }
        }

        public static void Restore()
        {

            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForDomain();

            if (store.FileExists(Preferences))
            {

                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(Preferences, FileMode.Open, store))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {

                        // The decrypted text is split on Environment.NewLine, which matches the
                        // AppendLine used in Save.
                        string data = TextHelper.Decrypt(reader.ReadToEnd(), Key);
                        if (string.IsNullOrWhiteSpace(data))
                        {
                            return;
                        }
                        else
                        {

                            foreach (string line in data.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None))
                            {
                                if (!string.IsNullOrWhiteSpace(line))
                                {
                                    try
                                    {
                                        // Splits at the first comma only, so "Title, a, b" gives
                                        // key "Title" and value "a, b" once the single space that
                                        // Save added is dropped.
                                        string[] split = line.Split(new char[] { ',' }, 2);
                                        string value = split[1].StartsWith(" ") ? split[1].Substring(1) : split[1];
                                        // Restored values are strings that replace or add entries;
                                        // keys absent from the file are left untouched.
                                        Application.Current.Properties[split[0]] = value;
                                    }
                                    catch (Exception e)
                                    {
                                        // A line without a comma makes split[1] throw; it is
                                        // logged and skipped so the remaining lines still load.
                                        AlvoLio.Debug.Logs.Print(e);
                                    }
                                }
                            }
                            
                        }
                    }
                }

            }

        }

        #endregion

    }

}
