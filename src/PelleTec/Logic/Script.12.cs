/*
 * Implements a handful of script commands: switching the FTP transfer mode, pausing, ending the
 * whole process, measuring and cutting text, and checking whether a file or directory exists
 * locally or on the FTP server. Every command hands its result back as a string, so numbers and
 * the "0"/"1" existence flags travel as text. All commands except Sleep and Stop wrap their work
 * in a try block, and any exception thrown inside, including PelleTecCommandException, goes to
 * ExceptionHandler, whose return value becomes the command's result. The FTP commands rely on the
 * shared ftpClient field, which must be assigned elsewhere in the class before they run; Exist
 * also requires it to report a live connection.
 */
using Rebex;
using Rebex.IO;
using Rebex.Net;
using System;
using System.Threading;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using App.Archive;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {

        #region "Other functions"
        /// <summary>
        /// This command sets the mode to active or passive.
        /// </summary>
        /// <param name="activate">If true, activates mode. Else activates passive mode.</param>
        /// <returns>Empty string</returns>
        protected string SetModeZ(bool activate)
        {
            // The only non-empty outcome comes from ExceptionHandler, for example when ftpClient
            // is null (GetType then throws) or when it has a type neither branch recognizes.
            try
            {
                if (activate)
                {
                    ShowMessage("Setting FTP client to active mode", MessageStyle.Verbose);
                }
                else
                {
                    ShowMessage("Setting FTP client to passive mode", MessageStyle.Verbose);
                }
                // The comparison is on the exact runtime type, so a class derived from
                // FtpTransferClient or FtpStorageProvider matches neither branch and falls through
                // to the "Unknown connection type" error. Both branches pass the same flag to
                // SetTransferMode.
                if(ftpClient.GetType() == typeof(FtpTransferClient))
                {
                    ((FtpTransferClient)ftpClient).SetTransferMode(activate);
                }
                else if(ftpClient.GetType() == typeof(FtpStorageProvider))
                {
                    ((FtpStorageProvider)ftpClient).SetTransferMode(activate);
                }
                else
                {
                    // Thrown inside the try, so it lands in the catch below like any other failure
                    // and never escapes the method.
                    throw new PelleTecCommandException()
                        { error_message = "Unknown connection type", error_code = (int)ErrorCodes.c_UNKNOWN_ERROR };
                }
                return "";
            }
            catch (Exception ex)
            {
                // The failure is reported under the "SetMode failed" label, and the string
                // ExceptionHandler returns replaces the empty success result.
                return ExceptionHandler(ex, "SetMode failed",
                    false);
            }
        }


        /// <summary>
        /// This function puts the script to sleep for a given number of seconds.
        /// </summary>
        /// <param name="s">non-negative integer written in argument form as a string</param>
        /// <returns>Empty string.</returns>
        protected string Sleep(string s)
        {
            // The message echoes the argument exactly as typed, before parsing, so a non-numeric
            // argument appears as written.
            ShowMessage("Sleeping for " + s + " seconds", MessageStyle.Verbose);
            // ParseInt gives 0 for text that is not a number, so only a negative value, which
            // Thread.Sleep would throw on, can be refused here.
            int value = ParseInt(s);
            // A negative number only logs a message. The command still returns an empty string, so
            // the script carries on without an error.
            if (value < 0)
            {
                ShowMessage("Non-integral or negative value passed to sleep command. No action taken.", MessageStyle.Normal);
            }
            else
            {
                ShowMessage("Execution will continue " + value.ToString() + " seconds after command.", MessageStyle.Verbose);
                // Seconds are turned into milliseconds, and the calling thread blocks for the
                // whole period. For example, "3" gives Thread.Sleep(3000), while "0" only yields
                // the rest of the time slice and returns at once.
                Thread.Sleep(value * 1000);
            }
            return "";
        }


        /// <summary>
        /// This function immediately stops execution of the script.
        /// </summary>
        /// <returns>An empty string, wich is never used. Script never reaches this line after this command is executed.</returns>
        protected string Stop()
        {
            ShowMessage("Script interrupted by \"stop\" command", MessageStyle.Critical);
            ShowMessage("Disconnecting...", MessageStyle.Verbose);
            // The finish report is sent with Resources.Report_IncompletedFailed and false. It must
            // happen before the exit below, because Environment.Exit ends the process and nothing
            // after it runs. The process exit code is the value of ErrorCodes.c_SUCCESS.
            report_finished_callback(Resources.Report_IncompletedFailed, false);
            //This function will never return.
            System.Environment.Exit((int)ErrorCodes.c_SUCCESS);
            return ""; // won't be called never the less.
        }


        /// <summary>
        /// This function takes a string and returns its length.
        /// </summary>
        /// <param name="s">String to be measured</param>
        /// <returns>A string in an argument form that contains the number if everything
        /// went well. Else returns an error message.</returns>
        protected string TextLength(string s)
        {
            try
            {
                ShowMessage("Measuring length of the string " + s, MessageStyle.Verbose);
                // If s is null, the log line above still runs because concatenating null yields
                // text, but s.Length throws, and the catch returns the ExceptionHandler result
                // instead of a number.
                int length = s.Length;
                // An empty string is not an error: it logs a notice and still returns "0".
                if (length == 0)
                {
                    ShowMessage("Empty string passed as argument to \"textlength\" command. No action taken.", MessageStyle.Normal);
                }
                else
                {
                    ShowMessage("The lenght of the string " + s.ToString() + " is measured", MessageStyle.Verbose);
                }
                // The result is the count of UTF-16 code units as decimal text; for example,
                // "hello" gives "5", and a character outside the Basic Multilingual Plane counts
                // as two.
                return length.ToString();
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "Unexpected error at textlength",
                    false);
            }
        }


        /// <summary>
        /// This function cuts substring from a string by index and length.
        /// </summary>
        /// <param name="source_string">Source string.</param>
        /// <param name="start">Initial index.</param>
        /// <param name="length">Length of substring.</param>
        /// <returns>Substring.</returns>

        protected string TextCut(string source_string, string start, string length)
        {
            try
            {
                // An empty length argument means cut to the end of the string. This branch only
                // picks the log text, and the real choice is made further down. A null length
                // throws here and goes to the catch.
                if (length.Equals(""))
                {
                    ShowMessage("Cutting substring from \"" + source_string + "\" starting at index " + start, MessageStyle.Verbose);
                }
                else
                {
                    ShowMessage("Cutting substring from \"" + source_string + "\" starting at index " + start + " with length " + length, MessageStyle.Verbose);
                }
                int start_int;
                // Start is 1-based, so zero, negative or non-numeric values are refused with
                // c_CONVERT_FAIL. The value is later shifted down by one to get the 0-based index
                // Substring expects.
                if(!int.TryParse(start, out start_int) || start_int < 1)
                {
                    throw new PelleTecCommandException()
                        { error_message = "Failed to parse arguments into integer values", error_code = (int)ErrorCodes.c_CONVERT_FAIL };
                }
                int length_int = 0;
                // Length is parsed only when it is given, and an empty argument leaves length_int
                // at 0. A non-numeric or negative length raises the same conversion error as a bad
                // start.
                if (!length.Equals("") && (!int.TryParse(length, out length_int) || length_int < 0))
                {
                    throw new PelleTecCommandException()
                        { error_message = "Failed to parse arguments into integer values", error_code = (int)ErrorCodes.c_CONVERT_FAIL };
                }

                // A length of 0, whether written as "0" or left empty, takes the to-the-end
                // branch, so "0" never yields an empty substring.
                if (length_int != 0)
                {
                    // Example: source "abcdef", start "2", length "3" gives Substring(1, 3) =
                    // "bcd". If start plus length runs past the end, Substring throws and the
                    // catch below returns the ExceptionHandler result instead.
                    return source_string.Substring(start_int - 1, length_int);
                }
                // Example: source "abcdef", start "3" gives "cdef". Start "7", one past the last
                // character, gives an empty string, while start "8" throws and is handled by the
                // catch.
                return source_string.Substring(start_int - 1);
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "Unexpected error at textcut",
                    false);
            }
        }

        /// <summary>
        /// This function checks for existence of file or directory in
        /// local or remote computer
        /// </summary>
        /// <param name="location">Enum to state which location to check.</param>
        /// <param name="filename">Enum to state which type to check.</param>
        /// <param name="file_or_directory_name">Name of possibly existing file or directory.</param>
        /// <returns>String 0 if found, in other case 1.</returns>
        protected string Exist(ExistWhere location, ExistWhat filename, string file_or_directory_name)
        {
            try
            {
                // The return value is "0" when at least one match is found and "1" when none is,
                // decided purely by the match count. The HasPathSeparator checks in each branch
                // only choose which message is logged and at which style. Every ExistWhat value
                // other than DIRECTORY takes the file branch, and every location other than LOCAL
                // takes the FTP branch.
                if (filename == ExistWhat.DIRECTORY)
                {
                    if (location == ExistWhere.LOCAL)
                    {
                        ShowMessage("Checking existence of directories \"" + file_or_directory_name + "\" form local computer", MessageStyle.Verbose);
                        ShowMessage("Current local working directory is: ", MessageStyle.Verbose);
                        // The name is used as a search pattern in the top level of the current
                        // working directory, so wildcards such as * and ? can match several
                        // entries, and any positive count means found.
                        if (Directory.GetDirectories(".\\", file_or_directory_name).Length > 0)
                        {
                            if (HasPathSeparator(file_or_directory_name))
                            {
                                ShowMessage("File not found: " + file_or_directory_name, MessageStyle.Normal);
                            }
                            else
                            {
                                ShowMessage("* Directory \"" + file_or_directory_name + "\" found but not as a file", MessageStyle.Critical);
                            }
                            return "0";
                        }
                        else
                        {
                            if (HasPathSeparator(file_or_directory_name))
                            {
                                ShowMessage("* File \"" + file_or_directory_name + "\" found but not as a directory", MessageStyle.Critical);
                            }
                            else
                            {
                                ShowMessage("* Directory \"" + file_or_directory_name + "\" not found", MessageStyle.Normal);
                            }
                            return "1";
                        }
                    }
                    else
                    {
                        ShowMessage("Checking existence of directories \"" + file_or_directory_name + "\" on FTP server", MessageStyle.Verbose);
                        // A remote check refuses to run without a live connection. The
                        // c_CONNECT_ERROR exception is caught below, and its ExceptionHandler
                        // result is returned instead of "0" or "1".
                        if (!ftpClient.IsConnected())
                        {
                            throw new PelleTecCommandException()
                                { error_message = "Not connected to an FTP server", error_code = (int)ErrorCodes.c_CONNECT_ERROR };
                        }

                        ShowMessage("Current remote working directory is: ", MessageStyle.Verbose);
                        // Found means the client returns a non-empty listing for the given name,
                        // which yields "0"; an empty listing yields "1".
                        if (ftpClient.ListDirectories(file_or_directory_name).Count > 0)
                        {
                            if (HasPathSeparator(file_or_directory_name))
                            {
                                ShowMessage("File not found: " + file_or_directory_name, MessageStyle.Normal);
                            }
                            else
                            {
                                ShowMessage("Directory \"" + file_or_directory_name + "\" found but not as a file", MessageStyle.Critical);
                            }
                            return "0";
                        }
                        else
                        {
                            if (HasPathSeparator(file_or_directory_name))
                            {
                                ShowMessage("* File \"" + file_or_directory_name + "\" found but not as a directory", MessageStyle.Critical);
                            }
                            else
                            {
                                ShowMessage("Directory \"" + file_or_directory_name + "\" not found", MessageStyle.Critical);
                            }
                            return "1";
                        }
                    }
                }
                else
                {
                    if (location == ExistWhere.LOCAL)
                    {

                        ShowMessage("Checking existence of directories \"" + file_or_directory_name + "\" form local computer", MessageStyle.Verbose);
                        ShowMessage("Current local working directory is: ", MessageStyle.Verbose);
                        // This is the same pattern-based lookup as for directories, but through
                        // Directory.GetFiles, so only files in the top level of the current
                        // working directory can match.
                        if (Directory.GetFiles(".\\", file_or_directory_name).Length > 0)
                        {
                            if (HasPathSeparator(file_or_directory_name))
                            {
                                ShowMessage("* File found but not as a directory: " + file_or_directory_name, MessageStyle.Critical);
                            }
                            else
                            {
                                ShowMessage("Directory \"" + file_or_directory_name + "\" not found", MessageStyle.Normal);
                            }
                            return "0";
                        }
                        else
                        {
                            if (HasPathSeparator(file_or_directory_name))
                            {
                                ShowMessage("Directory \"" + file_or_directory_name + "\" found but not as a fiile", MessageStyle.Critical);
                            }
                            else
                            {
                                ShowMessage("Directory \"" + file_or_directory_name + "\" not found", MessageStyle.Normal);
                            }
                            return "1";
                        }
                    }
                    else
                    {
                        ShowMessage("Checking existence of directories \"" + file_or_directory_name + "\" on FTP server", MessageStyle.Verbose);
                        if (!ftpClient.IsConnected())
                        {
                            throw new PelleTecCommandException()
                                { error_message = "Not connected to an FTP server", error_code = (int)ErrorCodes.c_CONNECT_ERROR };
                        }

                        ShowMessage("Current remote working directory is: ", MessageStyle.Verbose);
                        // The remote file check mirrors the directory one through ListFiles: a
                        // non-empty listing returns "0" and an empty one returns "1".
                        if (ftpClient.ListFiles(file_or_directory_name).Count > 0)
                        {
                            if (HasPathSeparator(file_or_directory_name))
                            {
                                ShowMessage("* File found but not as a directory: " + file_or_directory_name, MessageStyle.Critical);
                            }
                            else
                            {
                                ShowMessage("Directory \"" + file_or_directory_name + "\" not found", MessageStyle.Normal);
                            }
                            return "0";
                        }
                        else
                        {
                            if (HasPathSeparator(file_or_directory_name))
                            {
                                ShowMessage("Directory \"" + file_or_directory_name + "\" found but not as a file", MessageStyle.Critical);
                            }
                            else
                            {
                                ShowMessage("Directory \"" + file_or_directory_name + "\" not found", MessageStyle.Critical);
                            }
                            return "1";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from either location, such as an invalid search pattern or a lost
                // connection, come back as the ExceptionHandler string rather than "0" or "1", so
                // a caller comparing against those two values sees neither.
                return ExceptionHandler(ex, "Failed getting file information",
                    false);
            }
        }

        #endregion
    }



}
