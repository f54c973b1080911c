using System;

namespace PelleTec.Logic.Exceptions
{
    /// <summary>
    /// Compares names of a list with one file name.
    /// </summary>
    public class FileNameFilter
    {
        public string filename;

        public bool EqualsFileNameCaseless(string name)
        {
            return string.Equals(name, filename, StringComparison.OrdinalIgnoreCase);
        }

        public bool EqualsFileName(string name)
        {
            return string.Equals(name, filename, StringComparison.Ordinal);
        }
    }
}
