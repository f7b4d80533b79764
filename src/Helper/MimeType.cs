namespace AlvoLio.Helper
{
    /// <summary>
    /// These are constant MIME strings. Entries containing "*" are wildcard patterns rather than
    /// concrete types, so match them as patterns, not by string equality.
    /// </summary>
    public class MimeType
    {
        public static readonly string TEXT_PLAIN = "text/plain";
        public static readonly string TEXT_HTML = "text/html";
        public static readonly string IMAGE = "image/*";
        public static readonly string IMAGE_JPEG = "image/jpeg";
        public static readonly string FONT = "fonts/*";
        public static readonly string APPLICATION_ZIP = "application/zip";
        public static readonly string APPLICATION_PDF = "application/pdf";
        public static readonly string APPLICATION_EPUB = "application/epub+zip";
        public static readonly string APPLICATION_STREAM = "application/octet-stream";
        public static readonly string ALL = "*/*";
        public static readonly string DIRECTORY = "vnd.android.document/directory";
    }
}
