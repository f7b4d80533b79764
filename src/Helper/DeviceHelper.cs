/*
 * Builds a display label for this machine and a persistent device identifier. GetId returns the id
 * stored in application settings. Only when none is stored does it derive one: it takes the
 * publisher-scoped system id from GetSystemId, hashes it into a GUID and saves it. The value
 * therefore stays the same across runs unless the setting is cleared.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;
using AlvoLio.Debug;
using AlvoLio.Properties;

namespace AlvoLio.Helper
{
    public class DeviceHelper
    {
        /// <summary>
        /// Lowercases the machine name and then title-cases it, so MYPC becomes Mypc and the result
        /// is "Windows, Mypc". If that throws, the name stays empty and the result is "Windows, ".
        /// </summary>
        public static string GetMachineName()
        {
            var name = string.Empty;
            try
            {
                name = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Environment.MachineName.ToLower());
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }

            return string.Join(", ", "Windows", name);
        }

        /// <summary>
        /// Returns the id as dash-separated hex pairs from BitConverter. It returns an empty string
        /// when the platform reports no source or the call throws.
        /// </summary>
        private static string GetSystemId()
        {
            try
            {
                var token = global::Windows.System.Profile.SystemIdentification.GetSystemIdForPublisher();
                if (token.Source != global::Windows.System.Profile.SystemIdentificationSource.None)
                {
                    var dataReader = DataReader.FromBuffer(token.Id);
                    var bytes = new byte[token.Id.Length];
                    dataReader.ReadBytes(bytes);
                    return BitConverter.ToString(bytes);
                }
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }

            return string.Empty;
        }

        public static string GetId()
        {
            // MD5 always yields 16 bytes, so an empty array comes back only when hashing threw.
            // That sends GetId to the random-GUID branch.
            byte[] GetHash(string systemId)
            {
                try
                {
                    var provider = new MD5CryptoServiceProvider();
                    return provider.ComputeHash(Encoding.ASCII.GetBytes(systemId));
                }
                catch (Exception exception)
                {
                    Logs.Print(exception);
                }

                return new byte[] { };
            }

            if (string.IsNullOrWhiteSpace(Settings.Default.DeviceId))
            {
                var hashBytes = GetHash(GetSystemId());
                if (hashBytes.Length == 16)
                {
                    // Guid stores its first three fields little-endian, so the "N" form (32 hex
                    // digits, no dashes) does not list the hash bytes in order. It is still the
                    // same for the same system id.
                    var guid = new Guid(hashBytes);
                    Settings.Default.DeviceId = guid.ToString("N");
                }
                else
                {
                    var guid = Guid.NewGuid();
                    Settings.Default.DeviceId = guid.ToString("N");
                }

                // Persists the new id so later calls return it straight from settings.
                Settings.Default.Save();
            }

            return Settings.Default.DeviceId;
        }
    }
}
