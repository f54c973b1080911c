/*
 * Declares the shared nested types of the Script class: callback delegates for messages, compile
 * errors, progress and completion; enums for sides, locations, transfer and sync modes, output
 * levels and message styles; exclusion-list helpers; a variable store; and the command exception.
 * ExclusionList stores names upper-cased and paths ending in '/', and MatchesPattern turns '*' and
 * '?' masks into anchored regular expressions. VariableStore keeps script variables in one static,
 * case-insensitive dictionary shared by every Script instance. PelleTecCommandException carries a
 * command name, a numeric code and message text in public fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using Rebex.Net;
using System.Windows.Forms;
using System.Drawing.Imaging;
using App.Archive;


namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Receives the compiler message, its line and column, and the surrounding script lines
        /// packed in a ScriptExtractToShowSyntaxError.
        /// </summary>
        public delegate void ShowCompilationErrorCallBackType(string compilation_error_message, int line, int column, ScriptExtractToShowSyntaxError script_extract);

        /// <summary>
        /// REMOTE has the same value as DOWNLOAD, so both names select one side and cannot appear
        /// as separate switch cases.
        /// </summary>
        protected enum ExclusionListSide { UPLOAD = 0, DOWNLOAD = 1, REMOTE = DOWNLOAD };

        public partial class ExclusionList
        {
            /// <summary>
            /// One exclusion: an upper-cased name, a flag telling a directory from a file, and a
            /// path that is either empty or ends in exactly one '/'.
            /// </summary>
            private class ExclusionEntry
            {
                public bool is_dirname;
                public string file_or_dirname;
                public string path;
            }

            public void AddItemLocal(bool is_dirname, string filename_or_dirname, string path)
            {
                // Upper-casing uses the current culture, so 'readme.txt' is stored as
                // 'README.TXT'.
                string filename_or_dirname_uppercase = filename_or_dirname.ToUpper();

                // A '/' is refused in the name and a backslash in the path; both throw
                // PelleTecCommandException with code 0 and the text in error_message.
                if (filename_or_dirname_uppercase.Contains('/'))
                {
                    throw new PelleTecCommandException() { error_message = App.Archive.AppStrings.We_cannot_exclude_a_file_or_subdirectory_with_a_slash_in_the_name, error_code = 0 };
                }
                if (path.Contains('\\'))
                {
                    throw new PelleTecCommandException() { error_message = App.Archive.AppStrings.We_cannot_exclude_a_path_with_a_backslash, error_code = 0 };
                }
                // Trailing slashes collapse to one: 'data/logs//' becomes 'data/logs/', '/' stays
                // '/', and an empty path stays empty rather than becoming '/'.
                string path_WithoutLastSlash = "";
                if (path.Length > 0)
                {
                    path_WithoutLastSlash = path.TrimEnd('/') + '/';
                }

                localExclusions.Add(new ExclusionEntry {
                    is_dirname = is_dirname,
                    file_or_dirname = filename_or_dirname_uppercase,
                    path = path_WithoutLastSlash
                });
            }

            /// <summary>
            /// The upload side clears localExclusions, the list AddItemLocal fills; the download
            /// side clears a separate list.
            /// </summary>
            public void ClearUpload()
            {
                localExclusions.Clear();
            }

            public void ClearDownload()
            {
                downloadEntries.Clear();
            }

            private bool MatchesPattern(string source, string matching_mask, bool case_sensitive)
            {
                // Regex.Escape turns '*' into '\*' and '?' into '\?', which are then replaced, so
                // '*.TX?' becomes '^.*\.TX.$'. That pattern matches 'A.TXT' but, because of the
                // anchors, not 'A.TXT.BAK'; any other regex characters stay literal.
                string regex_mask_escaped = "^" + Regex.Escape(matching_mask).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                bool result;
                // A new Regex is built on every call; with case_sensitive false, 'a.txt' also
                // matches the mask above.
                if (case_sensitive)
                {
                    result = new Regex(regex_mask_escaped).IsMatch(source);
                }
                else
                {
                    result = new Regex(regex_mask_escaped, RegexOptions.IgnoreCase).IsMatch(source);
                }
                return result;
            }

            private bool MatchesPathPattern(string path)
            {
                // A path holding a '/' passes only when it ends in '/': 'a/b/' and '/' return
                // true, while 'a/b' returns false.
                if (path.Contains('/'))
                {
                    if (path.Length > 1)
                    {
                        return path[path.Length - 1] == '/';
                    }
                    else
                    {
                        return true;
                    }
                }
                return Regex.IsMatch(path, @"^[A-Za-z]:/$");
            }

            private bool ContainsCultureAware(string left_str, string right_str)
            {
                // True only when left_str is found at position 0 of right_str under the current
                // culture's comparison, so this is a prefix test: 'AB' in 'ABC' gives true, while
                // 'AB' in 'XAB' gives index 1 and false.
                return (System.Threading.Thread.CurrentThread.CurrentCulture.CompareInfo.IndexOf(right_str, left_str) == 0);
            }
        }


        /// <summary>
        /// NotDefined sits between the two explicit choices, giving a third state when neither is
        /// given.
        /// </summary>
        public enum MatchIgnoreCaseParameter
        {
            CaseSensitive = 0,

            NotDefined = 1,

            Yes = 2
        }

        private static class VariableStore
        {
            /// <summary>
            /// One static dictionary for the whole process, keyed with InvariantCultureIgnoreCase,
            /// so 'Path' and 'PATH' name the same variable in every Script.
            /// </summary>
            private static Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            /// <summary>
            /// Reading a missing name is not an error: it inserts that name with an empty value, so
            /// a later ContainsKey finds it.
            /// </summary>
            public static string GetVariableValue(string variable_name)
            {
                if (variables.ContainsKey(variable_name))
                {
                    return variables[variable_name];
                }
                else
                {
                    variables.Add(variable_name, "");
                    return "";
                }
            }

            /// <summary>
            /// Adds a missing name or overwrites an existing value; either way the name then holds
            /// variable_value.
            /// </summary>
            public static void SetVariableValue(string variable_name, string variable_value)
            {
                if (variables.ContainsKey(variable_name))
                {
                    variables[variable_name] = variable_value;
                }
                else
                {
                    variables.Add(variable_name, variable_value);
                }
            }
        }


        protected enum ExistWhat { FILE, DIRECTORY };
        protected enum ExistWhere { LOCAL, REMOTE };
        protected enum FTPTransferType { ASCII, BINARY, EBCDIC };
        protected enum GetListWhat { LOCAL_FILES, LOCAL_DIRECTORIES, REMOTE_FILES, REMOTE_DIRECTORIES };
        protected enum GetTimeFormat { FORMAT0, FORMAT1, FORMAT2, FORMAT3, FORMAT4, YEAR, MONTH, DAY, HOUR, MIN, SEC, WEEKDAY, UNDEFINED }
        /// <summary>
        /// Local is an alias of LOCAL (0), so both spellings are one value.
        /// </summary>
        protected enum Location { LOCAL = 0, REMOTE = 1, Local = LOCAL };
        /// <summary>
        /// Levels rise from Silent 0 to Full 4, so they can be compared numerically.
        /// </summary>
        protected enum OutputDetailType { Silent = 0, Normal = 1, Verbose = 2, Debug = 3, Full = 4 };
        public enum ProtocolType { FTP, SFTP, FTPS, FTPS_IMPLICIT, FTPS_EXPLICIT, FTPS_EXPLICIT_ENCRYPT_DATA };
        protected enum SmtpSecurityProtocol { NOT_SET = 0, AUTO, SSL2, SSL3, TLS };
        protected enum SyncMethod { UPLOAD_DELETE = 0, DOWNLOAD_DELETE = 1, UPLOAD = 2, DOWNLOAD = 3 };
        /// <summary>
        /// REGULAR equals DIRECT (0), so both select the same mode.
        /// </summary>
        protected enum UploadMode { DIRECT = 0, TEMP = 1, REGULAR = DIRECT };
        /// <summary>
        /// normal, NORMAL, INFO and Output alias Normal, Info and Print_Message; because they share
        /// values, Enum.ToString may print either name of a pair.
        /// </summary>
        public enum MessageStyle { Normal, Error, Command_Header, Server_Conversation, Print_Message, Debug, pending, done, Info, Warning, Success, Blue, Red, DIAGNOSTIC, DebugScriptFile, DETAIL, QUIET, Private, Public, Description, Command, Response, Verbose, Critical, Subcommand, Ok, normal = Normal, NORMAL = Normal, INFO = Info, Output = Print_Message };

        /// <summary>
        /// Five pieces of script text around a compile error: two lines before it, the extract of
        /// the failing line and two lines after it, passed to ShowCompilationErrorCallBackType.
        /// </summary>
        public class ScriptExtractToShowSyntaxError {
            public string script_line_before_error_1;
            public string script_line_before_error_2;
            public string script_error_line_extract;
            public string script_line_after_error_1;
            public string script_line_after_error_2;
        }

        /// <summary>
        /// message_style defaults to Normal, so callers may pass only the text.
        /// </summary>
        public delegate void ShowMessageCallBackType(string msg, MessageStyle message_style = MessageStyle.Normal);
        public delegate void ReportFinishedCallbackType(int exit_code, bool exit_on_finish);
        public delegate void ReportFileTransferProgressCallbackType(long position, long total, long bytespersecond);
        public delegate void ShowFileOrFolderActionMessageCallbackType(string action, string explanation, string path, int indentation_level = 0);

        public class ThreadAbortExceptionExtraInfo {
            public bool exit_program;
        }

        /// <summary>
        /// Exception.Message keeps the default text because no constructor passes a message to the
        /// base class; the details are in error_code, error_message and command_being_run.
        /// </summary>
        public class PelleTecCommandException : Exception
        {
            public int error_code;
            public string command_being_run = "";
            public string error_message = "";
            /// <summary>
            /// The named codes are 11 to 13; the parameterless constructor and the exclusion list
            /// use 0.
            /// </summary>
            public const int ERR_FTP_FILE_DOES_NOT_EXIST = 11;
            public const int ERR_FTP_NOT_CONNECTED = 12;
            public const int ERR_FTP_INVALID_DATE_TIME = 13;

            public PelleTecCommandException(string command_name_param, int error_code_param, string error_message_param)
            {
                command_being_run = command_name_param;
                error_code = error_code_param;
                error_message = error_message_param;
            }

            /// <summary>
            /// Copies ErrorCode and Details from the ArchiveException; the original exception is
            /// not kept as InnerException.
            /// </summary>
            public PelleTecCommandException(string command_name_param, ArchiveException file_transfer_exception)
            {
                command_being_run = command_name_param;
                error_code = file_transfer_exception.ErrorCode;
                error_message = file_transfer_exception.Details;
            }

            public PelleTecCommandException()
            {
                command_being_run = "";
                error_code = 0;
                error_message = "";
            }
        }
    }
}
