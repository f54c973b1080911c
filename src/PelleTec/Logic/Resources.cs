namespace PelleTec.Logic
{
    /// <summary>
    /// Messages of the remote file commands, and the code reported when a script is stopped.
    /// </summary>
    public static class Resources
    {
        public const string ERR_NOT_CONNECTED = "Not connected to a server";
        public const string ERR_RENAME_STAR_DOT_MASK = "Several files can only be renamed to the mask *.";
        public const string ERR_RENAME_MASK_TO_SINGLE = "A single file cannot be renamed to a mask";
        public const string ERR_INVALID_DATE_TIME = " is not a valid date and time (YYYY.MM.DD HH:mm:ss)";
        public const string FTP_RENAMING_FILE = "Renaming file: ";
        public const int Report_IncompletedFailed = 1;
    }
}
