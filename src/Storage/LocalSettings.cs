/*
 * Copies settings between the application's Properties.Settings store and the Windows
 * ApplicationData local settings container. SaveToApplicationData pushes each non-null setting
 * value across. LoadFromApplicationData pulls every stored entry back, but only while no property
 * values are loaded. Both copy methods log failures per entry and for the whole loop, then save
 * the settings store in finally whether or not the copy succeeded. Create adds a value for a new
 * key at run time.
 */
using AlvoLio.Debug;
using System;
using System.Collections.Generic;
using System.Configuration;
using Windows.Storage;

namespace AlvoLio.Storage
{
    public class LocalSettings
    {

        public static void SaveToApplicationData()
        {
            try
            {
                foreach (SettingsPropertyValue v in Properties.Settings.Default.PropertyValues)
                {
                    object value = v.PropertyValue;
                    // Null values are skipped, so the container keeps whatever it held before for
                    // that name.
                    if (value != null)
                    {
                        try
                        {
                            // A value the container cannot store throws here; it is logged and the
                            // loop moves on to the next setting.
                            ApplicationData.Current.LocalSettings.Values[v.Name] = value;
                        } catch(Exception e)
                        {
                            Logs.Print(e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            finally
            {
                Properties.Settings.Default.Save();
            }
        }

        public static void LoadFromApplicationData()
        {
            // The copy back runs only while PropertyValues is empty; once any value is present,
            // the container is not read at all.
            if (Properties.Settings.Default.PropertyValues.Count == 0)
            {
                try
                {
                    foreach (KeyValuePair<string, Object> v in ApplicationData.Current.LocalSettings.Values)
                    {
                        try
                        {
                            // Each entry is assigned by its container key, so a key with no
                            // matching setting property throws, is logged, and the loop continues.
                            Properties.Settings.Default[v.Key] = v.Value;
                        } catch (Exception e)
                        {
                            Logs.Print(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
                finally
                {
                    Properties.Settings.Default.Save();
                }
            } 

        }

        /// <summary>
        /// Adds an entry to PropertyValues under key, handing the object over as its serialized
        /// value rather than as a deserialized property value.
        /// </summary>
        public static void Create(string key, object value)
        {
            SettingsProperty property = new SettingsProperty(key);
            Properties.Settings.Default.PropertyValues.Add(new SettingsPropertyValue(property)
            {
                SerializedValue = value
            });
        }


    }



}
