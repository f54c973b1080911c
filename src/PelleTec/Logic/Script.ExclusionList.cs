using System.Collections.Generic;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        public partial class ExclusionList
        {
            public bool DoesFileMatchUploadExclusionList(string path, string filename)
            {
                return MatchesEntry(localExclusions, false, path, filename, false);
            }

            public bool DoesDirectoryMatchUploadExclusionList(string path, string dirname)
            {
                return MatchesEntry(localExclusions, true, path, dirname, false);
            }

            public bool DoesFileMatchDownloadExclusionList(string path, string filename)
            {
                return MatchesEntry(downloadEntries, false, path, filename, true);
            }

            public bool DoesDirectoryMatchDownloadExclusionList(string path, string dirname)
            {
                return MatchesEntry(downloadEntries, true, path, dirname, true);
            }

            /// <summary>
            /// A file matches file entries and a folder matches folder entries, by the entry's
            /// wildcard mask. An entry with an empty path applies in every folder, one with a path
            /// applies in that folder and below. Local names are stored uppercased, so the upload
            /// side compares names without case; remote names are compared as given.
            /// </summary>
            private bool MatchesEntry(List<ExclusionEntry> entries, bool is_dirname, string path, string name, bool case_sensitive)
            {
                // The folder is brought to the stored form: '/' separators, ending in one '/'.
                string folder = path.Replace(NG_PathSeparator, PG_PathSeparator).TrimEnd(PG_PathSeparator) + PG_PathSeparator;
                foreach (ExclusionEntry entry in entries)
                {
                    if (entry.is_dirname == is_dirname
                        && MatchesPattern(name, entry.file_or_dirname, case_sensitive)
                        && (!MatchesPathPattern(entry.path) || ContainsCultureAware(entry.path, folder)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
