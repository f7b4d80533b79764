/*
 * Reversible string encoding: DES encryption with a key from the caller or a built-in key, plus
 * plain Base64 through Encrypts and Decrypts. Encrypt produces Base64 text that Decrypt reverses
 * when given the same key. Each method returns its input unchanged when the input is blank or an
 * operation throws, so callers get the original text back instead of an error.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using AlvoLio.Debug;

namespace AlvoLio.Helper
{
    public class TextHelper
    {
        /// <summary>
        /// Lazy defers creating the built-in key until the one-argument Encrypt or Decrypt first
        /// runs.
        /// </summary>
        private static readonly Lazy<string> LazyKey = new(() => "Standard");

        public static string Encrypt(string text)
        {
            return Encrypt(text, LazyKey.Value);
        }

        public static string Decrypt(string text)
        {
            return Decrypt(text, LazyKey.Value);
        }

        /// <summary>
        /// The key's UTF-8 bytes serve as both key and IV, and DES needs exactly 8 bytes. Any other
        /// length makes the setter throw; that is logged and the plaintext is returned.
        /// </summary>
        public static string Encrypt(string text, string key)
        {
            if (!string.IsNullOrWhiteSpace(text) && !string.IsNullOrWhiteSpace(key))
            {
                try
                {
                    var desCryptoServiceProvider = new DESCryptoServiceProvider
                    {
                        Key = Encoding.UTF8.GetBytes(key),
                        IV = Encoding.UTF8.GetBytes(key)
                    };
                    var bytes = Encoding.UTF8.GetBytes(text);
                    using var memoryStream = new MemoryStream();
                    using (var cryptoStream =
                           new CryptoStream(memoryStream, desCryptoServiceProvider.CreateEncryptor(),
                               CryptoStreamMode.Write))
                    {
                        try
                        {
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            // FlushFinalBlock writes the last, padded block; without it the output
                            // would lack that block.
                            cryptoStream.FlushFinalBlock();
                        }
                        catch (Exception exception)
                        {
                            Logs.Print(exception);
                        }
                    }

                    // Runs after the inner using has disposed the CryptoStream, which also closes
                    // memoryStream; ToArray still works on a closed MemoryStream.
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
                catch (Exception exception)
                {
                    Logs.Print(exception);
                }
            }

            return text;
        }

        public static string Decrypt(string text, string key)
        {
            if (!string.IsNullOrWhiteSpace(text) && !string.IsNullOrWhiteSpace(key))
            {
                try
                {
                    var desCryptoServiceProvider = new DESCryptoServiceProvider
                    {
                        Key = Encoding.UTF8.GetBytes(key),
                        IV = Encoding.UTF8.GetBytes(key)
                    };
                    // Input that is not valid Base64 throws here and, after logging, is returned
                    // unchanged.
                    var bytes = Convert.FromBase64String(text);
                    using var memoryStream = new MemoryStream();
                    using (var cryptoStream =
                           new CryptoStream(memoryStream, desCryptoServiceProvider.CreateDecryptor(),
                               CryptoStreamMode.Write))
                    {
                        try
                        {
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            // Padding is checked when the final block is flushed, so a wrong key
                            // or corrupted input typically fails at this call.
                            cryptoStream.FlushFinalBlock();
                        }
                        catch (Exception exception)
                        {
                            Logs.Print(exception);
                        }
                    }

                    return Encoding.UTF8.GetString(memoryStream.ToArray());
                }
                catch (Exception exception)
                {
                    Logs.Print(exception);
                }
            }

            return text;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes as Base64 with no key. Null input throws inside the try and
        /// comes back as null.
        /// </summary>
        public static string Encrypts(string text)
        {
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }

            return text;
        }

        /// <summary>
        /// Reverses Encrypts; text that is not valid Base64 is returned unchanged.
        /// </summary>
        public static string Decrypts(string text)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }

            return text;
        }
    }
}
