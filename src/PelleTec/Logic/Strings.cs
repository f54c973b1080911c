/*
 * Text pieces and composite format strings for four commands; the GetTimeFormatN patterns and the
 * GetCurrentTime_FORMATN strings pair up by number.
 */
namespace PelleTec.Logic
{
    /// <summary>
    /// Messages, formats and day names of GetList, GetParam, GetTime and RawCommand.
    /// </summary>
    public static class Strings
    {
        public const string LocalFiles = "local files";
        public const string LocalDirectories = "local directories";
        public const string RemoteFiles = "remote files";
        public const string RemoteDirectories = "remote directories";
        public const string GetList_mask = "GetList: filling list ";
        public const string In = " with ";
        public const string Parameter_NOT_specified = " (no wildcard specified)";
        /// <summary>
        /// Opens a double quote before the mask; GetParam2 and RawCommand2 hold the closing quote
        /// for GetParam and RawCommand.
        /// </summary>
        public const string wildcard = " matching \"";
        public const string LocalCommand = "Listing local files...";
        public const string RemoteCommand = "Listing remote files...";
        public const string DirectoryCommand = "Listing directories...";
        /// <summary>
        /// Singular and plural nouns for a count, as in 1 file and 2 files.
        /// </summary>
        public const string files1 = "file";
        public const string files2 = "files";
        public const string directories1 = "directory";
        public const string directories2 = "directories";
        public const string GetList_getting = "Found ";
        public const string GetList_getting2 = " ";
        public const string Finished = "";
        public const string Exception_GetList = "GetList";
        public const string GetParam = "GetParam: reading parameter \"";
        public const string GetParam2 = "\"";
        /// <summary>
        /// States the rule for indexes: counting starts at 1, so neither 0 nor 2.5 qualifies.
        /// </summary>
        public const string GetParam_the_parameter = "The parameter index must be a whole number greater than 0";
        public const string Exception_GetParam = "GetParam";
        public const string GetTimeFormat0 = "YYYY.MM.DD HH:MM:SS";
        public const string GetTimeFormat1 = "DD.MM.YYYY HH:MM";
        public const string GetTimeFormat2 = "YYYY.MM.DD HH:MM";
        public const string GetTimeFormat3 = "YYYY.MM.DD";
        public const string GetTimeFormat4 = "HH:MM";
        public const string GetCurrentTime_YEAR = "year";
        public const string MONTH = "month";
        public const string GetCurrentTime_DAY = "day";
        public const string GetCurrentTime_HOUR = "hour";
        public const string GetCurrentTime_MIN = "minute";
        public const string GetCurrentTime_SEC = "second";
        public const string WEEKDAY = "weekday";
        public const string GetTimeFormat_getting = "GetTime: getting the current time as ";
        public const string GetTimeFormat_getting2 = "";
        public const string GetTimeFormat_no_arguments = "GetTime: getting the current time as YYYY.MM.DD HH:MM:SS";
        /// <summary>
        /// The D specifier pads integers with zeros, so 7 under D4 prints 0007 and 5 under D2
        /// prints 05. It accepts only integral types, so a double argument raises FormatException.
        /// </summary>
        public const string GetCurrentTime_FORMAT0 = "{0:D4}.{1:D2}.{2:D2} {3:D2}:{4:D2}:{5:D2}";
        /// <summary>
        /// Argument order differs from FORMAT0: following the DD.MM.YYYY of GetTimeFormat1, {0} is
        /// laid out as the two-digit day and {2} as the four-digit year.
        /// </summary>
        public const string GetCurrentTime_FORMAT1 = "{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}";
        public const string GetCurrentTime_FORMAT2 = "{0:D4}.{1:D2}.{2:D2} {3:D2}:{4:D2}";
        public const string GetCurrentTime_FORMAT3 = "{0:D4}.{1:D2}.{2:D2}";
        /// <summary>
        /// Has only two fields, hour and minute, so 9 and 5 give 09:05.
        /// </summary>
        public const string GetCurrentTime_FORMAT4 = "{0:D2}:{1:D2}";
        /// <summary>
        /// Listed Monday first; System.DayOfWeek numbers Sunday 0 and Monday 1, so an index taken
        /// from that enum does not follow this order.
        /// </summary>
        public const string Monday = "Monday";
        public const string Tuesday = "Tuesday";
        public const string Wednesday = "Wednesday";
        public const string Thursday = "Thursday";
        public const string Friday = "Friday";
        public const string Saturday = "Saturday";
        public const string Sunday = "Sunday";
        public const string Exception_GetTime = "GetTime";
        public const string RawCommand = "RawCommand: sending \"";
        public const string RawCommand2 = "\"";
        public const string RawCommand_Authentication = "Not connected to a server: connect and log in before sending a raw command";
        public const string RawCommand_Plugin = "Raw commands cannot be sent over an SFTP connection";
        public const string RawCommand_NotInSpecified = "No raw command specified";
        /// <summary>
        /// Ends in a space, so the server's reply can follow it directly.
        /// </summary>
        public const string Response = "Response: ";
        public const string Exception_RawCommand = "RawCommand";
    }
}
