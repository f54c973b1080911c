using System.IO;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Commands return an empty string on success, as the other commands do.
        /// </summary>
        private const string success_string = "";
        private const string c_NO_ERR = "";

        /// <summary>
        /// Nothing turns call tracing on, so the local folder commands report negative error codes.
        /// </summary>
        private bool trace_calls = false;

        private const string NO_EMAIL_SERVER_SPECIFIED = "No email server specified. Set one with SetEmailServer first.";
        private const string INVALID_PORT_NUMBER = "Invalid port number. Use a number from 1 to 65535.";
        private const int SEND_EMAIL_ERROR = 1;

        /// <summary>
        /// '/' is the separator paths are stored and compared with; '\' is accepted on input and
        /// turned into '/'. LOCAL_FOLDERSEPARATOR is the local system's own.
        /// </summary>
        private const char PG_PathSeparator = '/';
        private const char NG_PathSeparator = '\\';
        private static readonly char LOCAL_FOLDERSEPARATOR = Path.DirectorySeparatorChar;

        /// <summary>
        /// Makes a local path absolute against the local working folder, with '/' separators. A
        /// trailing separator is kept, so a folder path can be joined with a file name. A blank
        /// path names no folder: GetFullPath refuses it instead of it becoming the working folder.
        /// </summary>
        private string NormalizeAddress(string path)
        {
            string local_path = path.Trim().Replace(NG_PathSeparator, PG_PathSeparator);
            return Path.GetFullPath(local_path.Length == 0 ? local_path : Path.Combine(Runtime.home_directory, local_path)).Replace(NG_PathSeparator, PG_PathSeparator);
        }
    }
}
