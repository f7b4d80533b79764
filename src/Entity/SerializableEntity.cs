/*
 * Holds constants shared by the entity classes, plus two static helpers. GenerateId uses the
 * current Unix time in milliseconds as a new numeric id. GenerateIdentifier turns such an id into
 * a GUID-formatted string by hashing it, so the same id always gives the same string;
 * NoteEntity.Identifier is built this way.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace AlvoLio.Entity
{
    public class SerializableEntity : ISerializable
    {
        public static readonly int ATTACHMENTS = 1;
        public static readonly int TRASH = 2;
        /// <summary>
        /// DEFAULT_CATEGORY_ID and ALL_ID share the value 0, and TAG_CATEGORY_ID and
        /// DEFAULT_FOLDER_ID share long.MaxValue with TRASH_FOLDER one below, so an id comparison
        /// alone cannot tell which member of a pair is meant.
        /// </summary>
        public static readonly long DEFAULT_CATEGORY_ID = 0L;
        public static readonly long TRASH_FOLDER = long.MaxValue - 1;
        public static readonly long ALL_ID = 0L;
        public const int DRIVE_TYPE_WEBDAV = 0;
        public const int DRIVE_TYPE_GOOGLE_DRIVE = 1;
        public const int DRIVE_TYPE_DROPBOX = 2;
        public const int DRIVE_TYPE_ONEDRIVE = 3;
        public static readonly int TYPE_FOLDER = 0;
        public static readonly int TYPE_TAG = 1;
        public const int TODAY = 0;
        public const long TAG_CATEGORY_ID = long.MaxValue;
        public const long DEFAULT_FOLDER_ID = long.MaxValue;
        public static readonly string DEFAULT_CATEGORY_COLOR = "#52BB93";

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Generates the identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public static string GenerateIdentifier(long id)
        {
            // The id's bytes are put in big-endian order before hashing, so the same id hashes
            // alike on any platform.
            byte[] source = BitConverter.GetBytes(id);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(source);
            }
            MD5CryptoServiceProvider serviceProvider = new MD5CryptoServiceProvider();
            source = serviceProvider.ComputeHash(source);
            // Forces the high nibble of byte 6 to 3 and the top two bits of byte 8 to binary 10,
            // the version and variant fields of an RFC 4122 version-3 UUID.
            source[6] &= 0x0f;
            source[6] |= 0x30;
            source[8] &= 0x3f;
            source[8] |= 0x80;

            // Guid(byte[]) reads its first four, next two and next two bytes as little-endian
            // integers; reversing those groups makes ToString print the hash bytes in their hashed
            // order.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(source, 0, 4);
                Array.Reverse(source, 4, 2);
                Array.Reverse(source, 6, 2);
            }
            Guid result = new Guid(source);
            return result.ToString();
        }

        /// <summary>
        /// Generates the identifier.
        /// </summary>
        /// <returns></returns>
        public static long GenerateId()
        {
            // Two calls within the same millisecond return the same value; the entity constructors
            // that take a timestamp store it as the id.
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }
    }
}
