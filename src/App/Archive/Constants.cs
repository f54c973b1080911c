// Stand-in for the program's hidden number table. The real table is not part of the source and is
// not recreated here: every accessor returns 0, and Fill leaves the table unchanged.
namespace App.Archive
{
    internal static class Constants
    {
        public static int Get(int id)
        {
            return 0;
        }

        public static int GetInt(int id)
        {
            return 0;
        }

        public static int GetValue(int id)
        {
            return 0;
        }

        public static int Value(int id)
        {
            return 0;
        }

        public static int get_item(int id)
        {
            return 0;
        }

        public static void Fill(bool[,] table, int id)
        {
        }
    }
}
