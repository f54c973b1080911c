namespace PelleTec.Logic
{
    public static class xmlparser
    {
        /// <summary>
        /// Paths longer than this are logged on a line of their own.
        /// </summary>
        public const int PATH_LENGTH = 60;
    }
}
