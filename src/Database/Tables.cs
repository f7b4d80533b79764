/*
 * Table names used by DatabaseHelper.Initialize when it creates the database's four tables.
 */
namespace AlvoLio.Database
{
    public class Tables
    {
        public static readonly string NOTE = "NOTE";

        public static readonly string FOLDER = "FOLDER";

        public static readonly string CATEGORY = "CATEGORY";

        public static readonly string DRIVE = "DRIVE";
    }
}
