using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.Security;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace PelleTec
{
    namespace Logic
    {

#if (PELLETEC_API_PROFESSIONAL)


        /// <summary>
        /// top level script class.   scripts with embedded script entires are injected to derive from this class.
        /// </summary>
        public abstract partial class Script
        {

            /// <summary>
            /// take the date time object in <paramref name="v"/> and render it as a four digit year, followed
            /// by a dash and a two digit month, followed by a dash and then a two digit day, followed by one whitespace character
            /// followed by a two digit hour, followed by a dash, followed by a two digit minute, followed by a dash followed
            /// by a two digit seconds.
            /// </summary>
            /// <param name="v">a date time to render</param>
            /// <returns>a date time in to format described in the summary</returns>
            private string FormatTimestamp(DateTime v)
            {
                return v.Year.ToString("D4") + "-" + v.Month.ToString("D2") + "-" + v.Day.ToString("D2") + " " + v.Hour.ToString("D2") + "-" + v.Minute.ToString("D2") + "-" + v.Second.ToString("D2");
            }

            /// <summary>
            /// determine if the name in <paramref name="s"/> is supported; any non empty name is.
            /// </summary>
            /// <param name="s">string to inspect</param>
            /// <returns>true if the name is supported</returns>
            private bool IsSupportedName(string s)
            {
                return s != "";
            }

            /// <summary>
            /// Given a string <paramref name="s"/>, search it for all variables of the form $(name) and replace
            /// all of these with the command line equivelent %name%.
            /// </summary>
            /// <param name="s">string possibly holding variable notation</param>
            /// <returns><paramref name="s"/> with variable notation translated to command line equivelents</returns>
            protected string ExpandString(string s)
            {
                return Regex.Replace(s, @"\$\((?<var>[0-9\w\.]+)\)", delegate(Match m)
                {
                    return "%" + m.Groups["var"].Value + "%";
                }
                );
            }

            private bool HasPathSeparator(string src)
            {
                return src.IndexOfAny(new char[] { '*', '?' }) != -1;
            }

            /// <summary>
            /// given a string <paramref name="src"/> possibly containing the wildcard characters * and ?, transform <paramref name="src"/>
            /// to be a valid .NET regular expression string and test <paramref name="match_against"/> against that regular
            /// expression. For example the search specification "*.csproj" finds all C sharp project files.
            /// </summary>
            /// <param name="match_against">a string to be tested against <paramref name="src"/></param>
            /// <param name="src">a string possibly containing the tokens * and ?</param>
            /// <param name="case_sensitive">true to compare with case, false to ignore case</param>
            /// <returns>true on success, false otherwise</returns>
            private bool IsPatternMatch(string match_against, string src, bool case_sensitive)
            {
                string t = @"^" + Regex.Escape(src).Replace(@"\*", @".*").Replace(@"\?", ".") + @"$";
                Regex r;
                if (case_sensitive == true)
                {
                    r = new Regex(t);
                }
                else
                {
                    r = new Regex(t, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }

                return r.IsMatch(match_against);
            }


            /// <summary>
            /// take the string <paramref name="path"/> and split it into a full directory name, and a filename.
            /// The directory or path information
            /// is found to be everything up to and including the last '/' or '\' character and will be returened in 
            /// <paramref name="dir"/>.  The file name is the string found after the last occurance of '/' or '\'.
            /// This variable is returned in <paramref name="filename"/>.
            /// </summary>
            /// <param name="path">path to seperate</param>
            /// <param name="dir">directory portion of path</param>
            /// <param name="filename">filename portion of path</param>
            public void SeparatePath(string path, out string dir, out string filename)
            {
                int a = path.Length;
                int d = 0;
                for (int i = 0; i < a; i++)
                {
                    if (path[i] == '/' || path[i] == '\\')
                    {
                        d = i + 1;

                    }
                }

                dir = path.Substring(0, d);
                filename = path.Substring(d);

            }

            private string FormatEmptyTime(DateTime v)
            {
                return "";
            }

            private bool CanOverwriteFile(string source_file, string target_file, int transfer_mode, string option)
            {
                return true;
            }

            /// <summary>
            /// given a server side path that <em>may</em> be relative to the current
            /// working directory, translate that path to an absolute path.  A path
            /// starting with '/' is already absolute and is returned unchanged.
            /// </summary>
            /// <param name="s">to convert to absolute path</param>
            /// <returns>an absolute path on the server</returns>
            private string ResolveAbsolutePath(string s)
            {
                string t = s.Trim();
                if (t.Length > 0 && t[0] == '/')
                {
                    return s;
                }
                return ftpClient.GetCurrentDirectory() + s;
            }

            /// <summary>
            /// handle local script changing the current working directory.
            /// </summary>
            /// <param name="dir">the directory to change current working directory to</param>
            /// <returns>true on success, false otherwise</returns>
            protected string LocalChDir(String dir)
            {
                try
                {
                    ShowMessage("Local Changing current working directory to: " + dir + " ...", MessageStyle.pending, null);
                    if (dir.Trim().Length == 0)
                    {
                        throw new PelleTecCommandException
                        { error_message = "local cd claims occurly empty string. string needs at least 1character to branch the directory structure off.", error_code = 1 };
                    }
                    Directory.SetCurrentDirectory(NormalizeAddress(dir));


                    ShowMessage("Local Changing current working directory to: " + Directory.GetCurrentDirectory() + " success ). ", MessageStyle.done, null);
                    binaryMode = true;
                    return success_string;
                }
                catch (Exception x)
                {
                    return ExceptionHandler(x, "LocalChDir", !trace_calls);
                }
            }

            /// <summary>
            /// determine what the current working directory is on the local machine
            /// performing the script.
            /// </summary>
            /// <returns>the current working directory according to  the local computer.</returns>
            protected string LocalCwDir()
            {
                try
                {
                    ShowMessage("Determining local current working directory.", MessageStyle.pending, null);
                    string d = NormalizeAddress(Directory.GetCurrentDirectory());
                    ShowMessage("Current local working directory was found to be: " + d, MessageStyle.normal, null);
                    return d;
                }
                catch (Exception x)
                {
                    return ExceptionHandler(x, "LocalCwDir", !trace_calls);
                }
            }

            /// <summary>
            /// create a directory on the local computer
            /// </summary>
            /// <param name="dir">the name  or the full path of the directory to create local.</param>
            /// <returns>true on success, false otherwise</returns>
            protected string LocalMkDir(String dir)
            {
                try
                {
                    ShowMessage("Local Making directory: " + dir + (" ..."), MessageStyle.pending, null);
                    string d = NormalizeAddress(dir);
                    ShowMessage("Creating directory path: " + d, MessageStyle.pending, null);
                    DirectoryInfo di = Directory.CreateDirectory(NormalizeAddress(d));
                    return success_string;
                }
                catch (Exception x)
                {
                    return ExceptionHandler(x, "LocalMkDir", !trace_calls);
                }
            }

            /// <summary>
            /// delete a directory on the local computer
            /// </summary>
            /// <param name="dir">delete a directory on the local computer</param>
            /// <returns>true on success, false otherwise</returns>
            protected string LocalRmDir(String dir)
            {
                try
                {
                    ShowMessage("Local Deleting directory: " + dir + " ...", MessageStyle.pending, null);
                    string d = NormalizeAddress(dir);
                    Directory.Delete(d, true);
                    ShowMessage("Directory: " + d + " deleted (deleted).", MessageStyle.done, null);
                    return success_string;
                }
                catch (Exception x)
                {
                    return ExceptionHandler(x, "LocalRmDir", !trace_calls);
                }
            }

            /// <summary>
            /// instruct the current FTP object to change the current working directory
            /// </summary>
            /// <param name="dir">the current working directory to set in the internal FTP object</param>
            /// <returns>true on success, false otherwise</returns>
            protected string ChDir(string dir)
            {
                try
                {
                    ShowMessage("Current Working Directory set to: " + dir + " ...", MessageStyle.pending, null);
                    if (!ftpClient.IsConnected())
                    {
                        throw new PelleTecCommandException
                        { error_message = "No FTP Session. can not issue cd const.", error_code = 1 };
                    }
                    if (dir.Trim().Length == 0)
                    {
                        throw new PelleTecCommandException
                        { error_message = "Current working directory may not be empty string.", error_code = 1 };
                    }
                    string dd = NormalizePath(dir);
                    ftpClient.ChangeDirectory(dd);
                    ShowMessage("Current Working Directory change command issued. New current working directory (according to server): " + NormalizePath(ftpClient.GetCurrentDirectory()), MessageStyle.done, null);
                    return success_string;
                }
                catch (Exception x)
                {
                    return ExceptionHandler(x, "ChDir", !trace_calls);
                }
            }

            /// <summary>
            /// determine the current working directory
            /// </summary>
            /// <returns>the current working directory in the internal FTP object; null on error</returns>
            protected string CwDir()
            {
                try
                {
                    ShowMessage("Determining server side current working directory. Issuing command: pwd ...", MessageStyle.pending, null);
                    string x = NormalizePath(ftpClient.GetCurrentDirectory());
                    ShowMessage("Server side current working directory was found to be: " + x, MessageStyle.normal, null);
                    return x;
                }
                catch (Exception x)
                {
                    return ExceptionHandler(x, "CwDir", !trace_calls);
                }
            }

            /// <summary>
            /// make a new directory at the specified location
            /// </summary>
            /// <param name="dir">the name of the directory to make</param>
            /// <returns>true on success, false otherwise</returns>
            protected string MkDir(string dir)
            {
                try
                {
                    ShowMessage("Server side making new directory/folder:  " + dir + " ...", MessageStyle.pending, null);
                    string d = NormalizePath(dir);
                    ShowMessage("Server side making directory/folder at remote path:  " + d, MessageStyle.pending, null);
                    ftpClient.CreateDirectory(d);
                    return success_string;
                }
                catch (Exception x)
                {
                    return ExceptionHandler(x, "MkDir", !trace_calls);
                }
            }


            /// <summary>
            /// delete a directory on a remote FTP/SFTP server
            /// </summary>
            /// <param name="dir">the directory in which to delete on the remote FTP/SFTP server</param>
            /// <returns>true on success, false otherwise</returns>
            protected string RmDir(string dir)
            {
                string old_cwd = "";
                try
                {
                    ShowMessage("server side removing directory foler: " + dir + " ...", MessageStyle.pending, null);
                    old_cwd = ftpClient.GetCurrentDirectory();
                    string d = NormalizePath(dir);
                    RemoveDirectoryTree(d);
                    ShowMessage("server side removing directory foler: " + d, MessageStyle.pending, null);
                    ftpClient.RemoveDirectory(d);
                    return success_string;
                }
                catch (Exception x)
                {
                    try
                    {
                        ftpClient.ChangeDirectory(old_cwd);
                    }
                    catch
                    {

                    }
                    return ExceptionHandler(x, "RmDir", !trace_calls);

                }
            }


            private void RemoveDirectoryTree(String b)
            {
                try
                {
                    ftpClient.ChangeDirectory(b);
                    string j = ftpClient.GetCurrentDirectory();
                    foreach (string k in ftpClient.ListFiles(""))
                    {
                        if (!exclusionList.DoesFileMatchDownloadExclusionList(j, k))
                        {
                            ShowMessageFileOrFolderAction("Removing file ", "", j + k, true, 0);
                            ftpClient.Delete(k);
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction("Skipping file ", " because it was marked for exclusion internally by PelleTec", j+k, true, 0);
                        }
                    }
                    foreach (string i in ftpClient.ListDirectories(""))
                    {
                        if (!exclusionList.DoesDirectoryMatchDownloadExclusionList(j, i))
                        {
                            RemoveDirectoryTree(i);
                            ShowMessageFileOrFolderAction("Removing directory/folder ", "", j+i, true, 0);
                            ftpClient.RemoveDirectory(i);
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction("Skipping directory/folder ", " because it was makred for exlusion internally by PelleTec", j+i, true, 0);
                        }

                    }
                    ftpClient.ChangeDirectory("..");
                }
                catch
                {
                    throw;
                }

            }


            /// <summary>
            /// given a user entered remote directory, collapse repeated forward slashes into one.
            /// </summary>
            /// <param name="dir">the directory to normalize slashes on</param>
            /// <returns>the trimmed directory without repeated forward slashes</returns>
            private string NormalizePath(string dir)
            {

                dir = Regex.Replace(dir.Trim(), @"/{2,}", @"/", RegexOptions.Compiled);

                return dir;

            }
        }
#endif// PELLETEC_API_PROFESSIONAL
    }
}
