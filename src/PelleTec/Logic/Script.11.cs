/*
 * Implements script commands that each return a string: listing local or remote files and
 * directories, reading a command-line parameter, formatting the current time, and sending a raw
 * command over the open connection. Every method first reports its action through ShowMessage,
 * then does the work, and on any exception returns whatever ExceptionHandler gives for a
 * method-specific message. Local listings read Runtime.home_directory. Remote listings and
 * RawCommand go through the shared ftpClient field, so a connection set up elsewhere must already
 * exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Collections.Generic;
using App.Archive;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Returns a status string (Strings.Finished on success) and passes the names back through
        /// returned_list, joined by '\0'. For example, files "a.txt" and "b.txt" give
        /// "a.txt\0b.txt". list_variable_name only appears in the message text.
        /// </summary>
        protected string GetList(string list_variable_name, out string returned_list, GetListWhat what, string wildcard_exp)
        {
            try
            {
                // what_string only labels the source in the message and stays "" if what matches
                // no case.
                string what_string = "";
                switch (what)
                {
                    case GetListWhat.LOCAL_FILES: what_string = Strings.LocalFiles; break;
                    case GetListWhat.LOCAL_DIRECTORIES: what_string = Strings.LocalDirectories; break;
                    case GetListWhat.REMOTE_FILES: what_string = Strings.RemoteFiles; break;
                    case GetListWhat.REMOTE_DIRECTORIES: what_string = Strings.RemoteDirectories; break;
                }

                // A null wildcard gets its own message, while an empty one takes the second branch
                // even though the local listings below treat empty the same as null.
                if (wildcard_exp == null)
                    ShowMessage(string.Concat(Strings.GetList_mask, list_variable_name, Strings.In, what_string, Strings.Parameter_NOT_specified), MessageStyle.Description);
                else
                    ShowMessage(string.Concat(Strings.GetList_mask, list_variable_name, Strings.In, what_string, Strings.wildcard, wildcard_exp, Strings.GetParam2), MessageStyle.Description);

                List<string> list = new List<string>();
                string listtype = "";

                // getting the list
                switch (what)
                {
                    case GetListWhat.LOCAL_FILES:
                        ShowMessage(Strings.LocalCommand, MessageStyle.Command);
                        // A null or empty wildcard lists every file, otherwise it is used as a
                        // Directory.GetFiles search pattern. The full paths returned are cut down
                        // to bare names through FileInfo.Name.
                        var a = wildcard_exp != null && wildcard_exp.Length > 0 ? Directory.GetFiles(Runtime.home_directory, wildcard_exp).ToList() : Directory.GetFiles(Runtime.home_directory).ToList();
                        foreach (string file in a)
                        {
                            FileInfo file_info = new FileInfo(file);
                            list.Add(file_info.Name);
                        }
                        // A count of zero selects the files1 wording and any other count selects
                        // files2 for the summary message.
                        if (list.Count == 0)
                            listtype = Strings.files1;
                        else
                            listtype = Strings.files2;
                        break;
                    case GetListWhat.LOCAL_DIRECTORIES:
                        ShowMessage(Strings.DirectoryCommand, MessageStyle.Command);
                        // Same as the file case: with no wildcard every subdirectory of the home
                        // directory is listed, and only the last path segment is kept.
                        var aa = wildcard_exp != null && wildcard_exp.Length > 0 ? Directory.GetDirectories(Runtime.home_directory, wildcard_exp).ToList() : Directory.GetDirectories(Runtime.home_directory).ToList();
                        foreach (string dir in aa)
                        {
                            DirectoryInfo directory_info = new DirectoryInfo(dir);
                            list.Add(directory_info.Name);
                        }
                        if (list.Count == 0)
                            listtype = Strings.directories1;
                        else
                            listtype = Strings.directories2;
                        break;
                    case GetListWhat.REMOTE_FILES:
                        ShowMessage(Strings.RemoteCommand, MessageStyle.Command);
                        // The wildcard is handed to the client unchanged, null included, and the
                        // client's list replaces the empty one created above.
                        list = ftpClient.ListFiles(wildcard_exp);
                        if (list.Count == 0)
                            listtype = Strings.files1;
                        else
                            listtype = Strings.files2;
                        break;
                    case GetListWhat.REMOTE_DIRECTORIES:
                        ShowMessage(Strings.DirectoryCommand, MessageStyle.Command);
                        // Remote directories follow the same pattern, with the client's list
                        // replacing the local one.
                        list = ftpClient.ListDirectories(wildcard_exp);
                        if (list.Count == 0)
                            listtype = Strings.directories1;
                        else
                            listtype = Strings.directories2;
                        break;
                }

                // Reports how many entries were found, using the singular or plural wording chosen
                // in the switch.
                ShowMessage(string.Concat(Strings.GetList_getting, list.Count, Strings.GetList_getting2, listtype), MessageStyle.Description);
                returned_list = "";

                // Each name is followed by '\0' and the trailing separators are trimmed
                // afterwards. An empty list therefore gives "", and one name gives that name with
                // no separator.
                foreach (string item in list)
                    returned_list += item + '\0';

                // get rid of trailing null characters
                returned_list = returned_list.TrimEnd('\0');

                return Strings.Finished;
            }
            catch (Exception e)
            {
                // The out parameter must be assigned on every path, so the error path gives an
                // empty list.
                returned_list = "";
                return ExceptionHandler(e, Strings.Exception_GetList, false);
            }
        }

        /// <summary>
        /// Treats s as a 1-based index into the process arguments. Non-numeric text raises error
        /// 9008 and zero or negatives raise 9012; both end in ExceptionHandler. An index past the
        /// end returns "" instead of an error.
        /// </summary>
        protected string GetParam(string s)
        {
            try
            {
                ShowMessage(Strings.GetParam + s + Strings.GetParam2, MessageStyle.Description);

                int param_index;

                if (!int.TryParse(s, out param_index))
                    throw new PelleTecCommandException(){error_message = Strings.GetParam_the_parameter, error_code = 9008};

                if (param_index <= 0)
                    throw new PelleTecCommandException(){error_message = Strings.GetParam_the_parameter, error_code = 9012};

                // Environment.GetCommandLineArgs puts the program path in element 0.
                List<string> commandline_ex_with_script = Environment.GetCommandLineArgs().ToList();

                // The count check keeps RemoveAt from failing on an empty list.
                if (commandline_ex_with_script.Count > 0)
                {
                    // When SFTP_SCRIPT_COMMANDLINE_EX is set to any value, even empty, the program
                    // path is dropped so index 1 is the first real argument. With args
                    // ["app.exe","x","y"] and the variable set, "2" returns "y". Without it, "2"
                    // returns "x".
                    if (Environment.GetEnvironmentVariable("SFTP_SCRIPT_COMMANDLINE_EX") != null)
                        commandline_ex_with_script.RemoveAt(0);
                }

                if (param_index > commandline_ex_with_script.Count)
                    return "";

                return commandline_ex_with_script[param_index - 1];
            }

            catch (Exception e)
            {
                return ExceptionHandler(e, Strings.Exception_GetParam, false);
            }
        }

        /// <summary>
        /// Returns the current local time as text in the chosen format, with FORMAT0 as the
        /// default. The first switch only builds the progress message and the second switch builds
        /// the value.
        /// </summary>
        protected string GetTime(GetTimeFormat format)
        {
            try
            {
                // if the parameter is not set, it will be GetTimeFormat.FORMAT0

                string format_string = "";
                if (format != GetTimeFormat.FORMAT0)
                {
                    switch (format)
                    {
                        case GetTimeFormat.FORMAT0: format_string = Strings.GetTimeFormat0; break;
                        case GetTimeFormat.FORMAT1: format_string = Strings.GetTimeFormat1; break;
                        case GetTimeFormat.FORMAT2: format_string = Strings.GetTimeFormat2; break;
                        case GetTimeFormat.FORMAT3: format_string = Strings.GetTimeFormat3; break;
                        case GetTimeFormat.FORMAT4: format_string = Strings.GetTimeFormat4; break;
                        case GetTimeFormat.YEAR: format_string = Strings.GetCurrentTime_YEAR; break;
                        case GetTimeFormat.MONTH: format_string = Strings.MONTH; break;
                        case GetTimeFormat.DAY: format_string = Strings.GetCurrentTime_DAY; break;
                        case GetTimeFormat.HOUR: format_string = Strings.GetCurrentTime_HOUR; break;
                        case GetTimeFormat.MIN: format_string = Strings.GetCurrentTime_MIN; break;
                        case GetTimeFormat.SEC: format_string = Strings.GetCurrentTime_SEC; break;
                        case GetTimeFormat.WEEKDAY: format_string = Strings.WEEKDAY; break;
                    }

                    ShowMessage(string.Concat(Strings.GetTimeFormat_getting, format_string, Strings.GetTimeFormat_getting2), MessageStyle.Description);
                }

                else
                {
                    ShowMessage(Strings.GetTimeFormat_no_arguments, MessageStyle.Description);
                    format = GetTimeFormat.FORMAT0;
                }

                string s = "";
                // The clock is read once, so every field comes from the same instant. Separate
                // reads could mix values from both sides of a minute or day boundary.
                DateTime current_time = DateTime.Now;

                switch (format)
                {
                    case GetTimeFormat.FORMAT0: s = string.Format(Strings.GetCurrentTime_FORMAT0, current_time.Year, current_time.Month, current_time.Day, current_time.Hour, current_time.Minute, current_time.Second); break;
                    case GetTimeFormat.FORMAT1: s = string.Format(Strings.GetCurrentTime_FORMAT1, current_time.Day, current_time.Month, current_time.Year, current_time.Hour, current_time.Minute); break;
                    case GetTimeFormat.FORMAT2: s = string.Format(Strings.GetCurrentTime_FORMAT2, current_time.Year, current_time.Month, current_time.Day, current_time.Hour, current_time.Minute); break;
                    case GetTimeFormat.FORMAT3: s = string.Format(Strings.GetCurrentTime_FORMAT3, current_time.Year, current_time.Month, current_time.Day); break;
                    case GetTimeFormat.FORMAT4: s = string.Format(Strings.GetCurrentTime_FORMAT4, current_time.Hour, current_time.Minute); break;
                    // The G precision counts significant digits and does not pad. Year 2024 gives
                    // "2024", and March gives "3" rather than "03". No field here has more digits
                    // than its precision.
                    case GetTimeFormat.YEAR: s = string.Format("{0:G4}", current_time.Year); break;
                    case GetTimeFormat.MONTH: s = string.Format("{0:G2}", current_time.Month); break;
                    case GetTimeFormat.DAY: s = string.Format("{0:G2}", current_time.Day); break;
                    case GetTimeFormat.HOUR: s = string.Format("{0:G2}", current_time.Hour); break;
                    case GetTimeFormat.MIN: s = string.Format("{0:G2}", current_time.Minute); break;
                    case GetTimeFormat.SEC: s = string.Format("{0:G2}", current_time.Second); break;
                    // The weekday is mapped to the names in Strings instead of the DayOfWeek enum
                    // text.
                    case GetTimeFormat.WEEKDAY: switch (current_time.DayOfWeek)
                        {
                            case DayOfWeek.Sunday: s = Strings.Sunday; break;
                            case DayOfWeek.Monday: s = Strings.Monday; break;
                            case DayOfWeek.Tuesday: s = Strings.Tuesday; break;
                            case DayOfWeek.Wednesday: s = Strings.Wednesday; break;
                            case DayOfWeek.Thursday: s = Strings.Thursday; break;
                            case DayOfWeek.Friday: s = Strings.Friday; break;
                            case DayOfWeek.Saturday: s = Strings.Saturday; break;
                        }
                        break;
                }
                // A format value matched by no case returns "".
                return s;
            }

            catch (Exception e)
            {
                return ExceptionHandler(e, Strings.Exception_GetTime, false);
            }

        }

        /// <summary>
        /// Sends s unchanged over the current connection and returns the server's reply. The checks
        /// run in order: not connected raises 9015, an SftpStorage client raises 9016, and blank
        /// text raises 9017. A null s throws at Trim and goes to ExceptionHandler.
        /// </summary>
        protected string RawCommand(string s)
        {
            try
            {
                ShowMessage(string.Concat(Strings.RawCommand, s, Strings.RawCommand2), MessageStyle.Description);

                if (!ftpClient.IsConnected())
                    throw new PelleTecCommandException(){error_message = Strings.RawCommand_Authentication, error_code = 9015};

                // This is an exact type comparison, so a type derived from SftpStorage would pass
                // this check.
                if (ftpClient.GetType() == typeof(SftpStorage))
                    throw new PelleTecCommandException(){error_message = Strings.RawCommand_Plugin, error_code = 9016};

                if (s.Trim().Length == 0)
                {
                    throw new PelleTecCommandException(){error_message = Strings.RawCommand_NotInSpecified, error_code = 9017};
                }

                string response = "";

                // Only these two client types can send raw text. With any other client type,
                // response stays "", and that empty reply is still shown and returned.
                if (ftpClient is FtpTransferClient)
                    response = (ftpClient as FtpTransferClient).SendRawCommand(s);
                else if(ftpClient is FtpStorageProvider)
                    response = (ftpClient as FtpStorageProvider).SendRawCommand(s);

                ShowMessage(Strings.Response + response, MessageStyle.Response);

                return response;
            }

            catch (Exception e)
            {
                return ExceptionHandler(e, Strings.Exception_RawCommand, false);
            }

        }
    }
}
