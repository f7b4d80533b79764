// Stand-in for the MimeMapping package, which is not served here: the one member the program
// calls, handing on to the MimeTypesMap table.
namespace MimeMapping
{
    public static class MimeUtility
    {
        public static string GetMimeMapping(string file)
        {
            return HeyRed.Mime.MimeTypesMap.GetMimeType(file);
        }
    }
}
