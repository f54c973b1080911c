/*
 * Implements three FTP or local file commands, reading a modification time, setting one and
 * renaming files, plus a helper that tests for a trailing "*." mask. Each command logs diagnostics
 * through ShowMessage, rejects bad input or a lost connection by throwing
 * PelleTecCommandException, and hands any exception to ExceptionHandler, whose return value
 * becomes the command result. A successful command returns an empty string, except GetFileTime,
 * which returns the time as text. Remote commands that take a path split it with SeparatePath,
 * change into the directory part, act on the name part and change back. The saved directory in
 * tmp1 is shared with the catch block, which returns to it after a failure.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.IO;
using Rebex.Net;

namespace PelleTec.Logic
{
    /// <summary>
    /// General class for all common functions, declarations, fields...
    /// </summary>
    public abstract partial class Script
    {
        /// <summary>
        /// Executes GET_FILE_TIME command.
        /// </summary>
        /// <param name="location">Remote (FTP) or Local path?</param>
        /// <param name="path">Path to remote or local folder</param>
        /// <returns></returns>
        protected string GetFileTime(Location location, string path)
        {
            // Holds the remote directory to return to; it stays empty unless a directory change
            // was made, which tells the catch block whether to restore anything.
            string tmp1 = "";
            try
            {
                if (location == Location.Local)
                {
                    ShowMessage("GetFileTime:" + @path + " ...", MessageStyle.DIAGNOSTIC);

                    // A missing local file is reported with the FTP error code, so callers see one
                    // code for both locations.
                    if (!File.Exists(path))
                        throw new PelleTecCommandException()
                        {
                            error_message = "File does not exist : " + @path,
                            error_code = PelleTecCommandException.ERR_FTP_FILE_DOES_NOT_EXIST
                        };

                    FileInfo fi = new FileInfo(path);

                    // Fields are zero-padded, so 5 March 2024 09:07:03 comes out as "2024.03.05
                    // 09:07:03", which SetFileTime's pattern takes back unchanged.
                    string ret = string.Format("{0:0000}.{1:00}.{2:00} {3:00}:{4:00}:{5:00}",
                            fi.LastWriteTime.Year,
                            fi.LastWriteTime.Month,
                            fi.LastWriteTime.Day,
                            fi.LastWriteTime.Hour,
                            fi.LastWriteTime.Minute,
                            fi.LastWriteTime.Second);

                    this.ShowMessage("GetFileTime:" + ret, MessageStyle.DIAGNOSTIC);
                    return ret;
                }
                else //Location.Remote
                {
                    ShowMessage("GetFileTime:" + @path + " ...", MessageStyle.DIAGNOSTIC);
                    // The connection is checked before any remote call, so a dropped session gives
                    // the not-connected error rather than a client exception.
                    if (!this.ftpClient.IsConnected())
                        throw new PelleTecCommandException()
                        {
                            error_message = Resources.ERR_NOT_CONNECTED,
                            error_code = PelleTecCommandException.ERR_FTP_NOT_CONNECTED
                        };

                    string shortMask, longMask;
                    // The second out argument receives the directory part and the third the name,
                    // so for "in/data.csv" the client changes into "in" and queries "data.csv".
                    SeparatePath(path, out longMask, out shortMask);
                    if (longMask.Length > 0)
                    {
                        tmp1 = this.ftpClient.GetCurrentDirectory();
                        this.ftpClient.ChangeDirectory(longMask);
                    }
                    DateTime modified_time = this.ftpClient.GetModifiedTime(shortMask);
                    if (longMask.Length > 0)
                    {
                        // Restoring the directory here keeps later commands that use relative
                        // paths working against the directory they expect.
                        this.ftpClient.ChangeDirectory(tmp1);
                    }
                    // Uses the same layout as the local branch, so both locations give text
                    // SetFileTime can parse.
                    string ret = string.Format("{0:0000}.{1:00}.{2:00} {3:00}:{4:00}:{5:00}",
                        modified_time.Year,
                        modified_time.Month,
                        modified_time.Day,
                        modified_time.Hour,
                        modified_time.Minute,
                        modified_time.Second);

                    this.ShowMessage("GetFileTime:" + ret, MessageStyle.DIAGNOSTIC);
                    return ret;
                }
            }
            catch (Exception exc)
            {
                // A failure while restoring the directory is swallowed, so ExceptionHandler still
                // gets the original exception.
                try
                {
                    if (tmp1.Length > 0)
                        this.ftpClient.ChangeDirectory(tmp1);
                }
                catch
                {
                }
                return this.ExceptionHandler(exc, "GetFileTime", false);
            } // try-catch
        }


        /// <summary>
        /// Executes RENAME_FILE command.
        /// </summary>
        /// <param name="origname">Original name</param>
        /// <param name="newname">New name</param>
        /// <returns></returns>
        protected string RenameFile(string origname, string newname)
        {
            string tmp1 = "";
            try
            {
                ShowMessage("RenameFile:" + @origname + "," + @newname +
                    " ...", MessageStyle.DIAGNOSTIC);

                if (!this.ftpClient.IsConnected())
                    throw new PelleTecCommandException()
                    {
                        error_message = Resources.ERR_NOT_CONNECTED,
                        error_code = PelleTecCommandException.ERR_FTP_NOT_CONNECTED
                    };

                string origPath;
                string origWildcard;
                string newPath;
                string newWildcard;

                // Both names are split the same way; only their name parts are used to choose
                // between a single rename and a listed batch.
                SeparatePath(origname, out origPath, out origWildcard);
                SeparatePath(newname, out newPath, out newWildcard);

                // When HasPathSeparator is true for the original name part, the new name part must
                // pass IsAsteriskDotWildcard, or the command fails before anything is renamed.
                if (HasPathSeparator(origWildcard))
                {
                    if (!IsAsteriskDotWildcard(newWildcard))
                    {
                        throw new PelleTecCommandException()
                        {
                            error_message = Resources.ERR_RENAME_STAR_DOT_MASK,
                            error_code = PelleTecCommandException.ERR_FTP_FILE_DOES_NOT_EXIST
                        };
                    }
                }

                // The reverse case, a plain original name with a new name part for which
                // HasPathSeparator is true, is rejected as well.
                if (!HasPathSeparator(origWildcard) 
                    && HasPathSeparator(newWildcard))
                {
                    throw new PelleTecCommandException()
                    {
                        error_message = Resources.ERR_RENAME_MASK_TO_SINGLE,
                        error_code = PelleTecCommandException.ERR_FTP_FILE_DOES_NOT_EXIST
                    };
                }
                // remember the current remote directory before renaming
                tmp1 = this.ftpClient.GetCurrentDirectory();
                // Counts renames only in the listed branch; the single-rename branch leaves it at
                // zero.
                int cnt = 0;
                if (!HasPathSeparator(origWildcard))
                {
                    // The single rename uses absolute paths built from the full arguments, so the
                    // directory is never changed in this branch.
                    string origAbsolute = ResolveAbsolutePath(origname);
                    string newAbsolute = ResolveAbsolutePath(newname);
                    ShowMessage(Resources.FTP_RENAMING_FILE
                        + origAbsolute 
                        + " => " + newAbsolute, MessageStyle.DIAGNOSTIC);
                    this.ftpClient.Rename(origAbsolute, newAbsolute);
                }
                else
                {
                    // rename every listed file that is not excluded
                    List<string> fileList = this.ftpClient.ListFiles(origWildcard);

                    string newFilter;
                    int dot_index = newWildcard.IndexOf(".");
                    // Keeps everything after the first dot of the new name part; for "*." this is
                    // empty, and with no dot IndexOf gives -1, so the whole part is kept.
                    newFilter = newWildcard.Substring(dot_index+1);

                    foreach (string fn in fileList)
                    {
                        // exclude all matching files
                        if (this.exclusionList.DoesFileMatchDownloadExclusionList(tmp1, fn))
                            continue;

                        // The last dot marks the extension, and a name with no dot keeps its full
                        // text; with "*." as the new mask, "archive.tar.gz" becomes "archive.tar."
                        // and "README" becomes "README.".
                        int pos = fn.LastIndexOf(".");
                        if (pos == -1)
                            pos = fn.Length;

                        string renamed = fn.Substring(0, pos);
                        renamed = renamed + "." + newFilter;
                        ShowMessage(Resources.FTP_RENAMING_FILE
                            + fn
                            + " => " + renamed, MessageStyle.DIAGNOSTIC);
                        this.ftpClient.Rename(fn, renamed);
                        cnt++;
                    }
                }
                if (cnt == 0)
                {
                    // The warning depends on HasPathSeparator for the full original name, not its
                    // name part, so an empty listed batch can pass without it.
                    if (HasPathSeparator(origname))
                    {
                        ShowMessage("WARN: no files renamed", MessageStyle.DIAGNOSTIC);
                    }
                }
                return "";
            }
            catch (Exception exc)
            {
                try
                {
                    if (tmp1.Length > 0)
                        this.ftpClient.ChangeDirectory(tmp1);
                }
                catch
                {
                    // do not rethrow exception
                }
                // Errors are reported under the name "RenamePath" rather than the method name.
                return this.ExceptionHandler(exc, "RenamePath", false);
            } // try-catch
        }


        /// <summary>
        /// Traverses given path and decides if it contains Asterisk Dot wildcard mask at its end, which is pretty 
        /// nasty and have to be handled specially during DELETE and RENAME commands.
        /// </summary>
        /// <param name="s">The path to be examined for Asterisk Dot wildcard</param>
        /// <returns>true if the given path ends with Asterisk Dot</returns>
        protected bool IsAsteriskDotWildcard(string s)
        {
            // The input must have at least two characters; an empty or one-character string makes
            // the index lookups throw before any check returns.
            if (s[s.Length - 1] != '.')
                return false;

            if (s[s.Length - 2] != '*')
                return false;

            // if there is something before Asterisk dot, i.e. "c:\x\*.", it does not mean *. wildcard
            // it means wildcard ONLY when there is pure "*." at the end, i.e. "*." or "c:\x\*."

            if (s.IndexOf('\\', 0) != -1)
                return false;

            if (s.IndexOf('/', 0) != -1)
                return false;
                                
            return true;
        }


        /// <summary>
        /// Sets last write time for given FTP or Local file
        /// </summary>
        /// <param name="location">Remote (FTP) or Local path?</param>
        /// <param name="path">Path to remote or local folder</param>
        /// <param name="new_date_time">Date and Time in format YYYY.MM.DD HH:mm:ss to be set to file</param>
        /// <returns></returns>
        protected string SetFileTime(Location location, string path, string new_date_time)
        {
            string tmp1 = "";
            try
            {
                if (location == Location.Local)
                {
                    this.ShowMessage("SetFileTime:" + "Local:" + @path + "," + @new_date_time + "...", MessageStyle.DIAGNOSTIC);
                }
                else
                {
                    this.ShowMessage("SetFileTime:" + "Remote:" + @path + "," + @new_date_time + "...", MessageStyle.DIAGNOSTIC);
                }

                // YYYY.MM.DD HH:mm:ss
                Match m = Regex.Match(new_date_time, @"^(\d{4})\.(\d{2})\.(\d{2}) (\d{2})\:(\d{2})\:(\d{2})$", 
                    RegexOptions.None);
                
                bool has_error = false;
                // This value is only a placeholder; it is overwritten on a successful parse and
                // never used when parsing fails.
                DateTime dt = DateTime.Now;
                if (!m.Success)
                {
                    has_error = true;
                }
                else
                {
                    try
                    {
                        string year, month, day, hour, minute, second;
                        year = m.Groups[1].Value;
                        month = m.Groups[2].Value;
                        day = m.Groups[3].Value;

                        hour = m.Groups[4].Value;
                        minute = m.Groups[5].Value;
                        second = m.Groups[6].Value;
                        
                        // The regex only checks digit counts, so "2024.02.30 10:00:00" matches but
                        // the DateTime constructor throws, and the catch turns this into the
                        // invalid date error.
                        dt = new DateTime(Int32.Parse(year), Int32.Parse(month), Int32.Parse(day),
                            Int32.Parse(hour), Int32.Parse(minute), Int32.Parse(second));
                    }
                    catch
                    {
                        has_error = true;
                    }
                }

                // The date is checked before the location or connection, so a bad date is reported
                // even when the FTP session is down.
                if (has_error)
                {
                    throw new PelleTecCommandException()
                    {
                        error_message = new_date_time + Resources.ERR_INVALID_DATE_TIME,
                        error_code = PelleTecCommandException.ERR_FTP_INVALID_DATE_TIME
                    };
                }

                if (location == Location.Local)
                {
                    ShowMessage("SetFileTime: File:" + @path + "->" + @new_date_time, MessageStyle.DIAGNOSTIC);
                    // The parsed time has no time zone, and File.SetLastWriteTime treats it as
                    // local time.
                    File.SetLastWriteTime(path, dt);
                }
                else //Location.Remote
                {
                    if (!this.ftpClient.IsConnected())
                        throw new PelleTecCommandException()
                        {
                            error_message = Resources.ERR_NOT_CONNECTED,
                            error_code = PelleTecCommandException.ERR_FTP_NOT_CONNECTED
                        };

                    string shortMask, longMask;
                    // Splits the path as GetFileTime does, and the directory is restored after
                    // setting the time so later relative paths still resolve.
                    SeparatePath(path, out longMask, out shortMask);
                    if (longMask.Length > 0)
                    {
                        tmp1 = this.ftpClient.GetCurrentDirectory();
                        this.ftpClient.ChangeDirectory(longMask);
                    }
                    ShowMessage("SetFileTime: File:" + @path + "->" + @new_date_time , MessageStyle.DIAGNOSTIC);
                    this.ftpClient.SetModifiedTime(shortMask, dt);

                    if (longMask.Length > 0)
                    {
                        this.ftpClient.ChangeDirectory(tmp1);
                    }
                }
                return "";
            }
            catch (Exception exc)
            {
                // Returns to the saved directory when a failure happens after the directory
                // change, ignoring any error from that step.
                try
                {
                    if (tmp1.Length > 0)
                        this.ftpClient.ChangeDirectory(tmp1);
                }
                catch
                {
                }
                return this.ExceptionHandler(exc, "SetFileTime", false);
            } // try-catch
        }
    }
}
