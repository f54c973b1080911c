// Stand-in for the program's hidden string table. The real table is not part of the source and
// is not recreated here: every accessor returns the blank string.
namespace App.Archive
{
    internal static class StringTable
    {
        public static string Get(int id)
        {
            return "";
        }

        public static string GetString(int id)
        {
            return "";
        }

        public static string get_item(int id)
        {
            return "";
        }
    }
}
