using System.IO;

namespace PelleTec.Logic
{
    public static class Runtime
    {
        /// <summary>
        /// The local working directory, which LocalChDir changes.
        /// </summary>
        public static string home_directory
        {
            get { return Directory.GetCurrentDirectory(); }
        }
    }
}
