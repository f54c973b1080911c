using System;

namespace PelleTec.Logic.Data
{
    /// <summary>
    /// A remote file of a download, found in a list of local names by its name.
    /// </summary>
    public class DownloadFileItem
    {
        public string filename;

        public bool MatchesFileName(string name)
        {
            return string.Equals(name, filename, StringComparison.Ordinal);
        }
    }
}
