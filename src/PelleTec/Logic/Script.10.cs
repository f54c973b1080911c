/*
 * Brings a local working folder and the current server folder into line by deletion, and supplies
 * small script helpers. The Download methods delete server files and folders whose names have no
 * local counterpart, while the Upload methods delete local files and folders missing from the
 * server; in both, entries matching the relevant exclusion list are only reported as skipped.
 * Names are compared as relative paths, resolved locally against the process working folder and
 * remotely against the FTP client's current folder, so both have to point at matching folders when
 * these run. DownloadDirectories hands each folder to DownloadFolder, which empties and removes
 * it. The protected helpers count lines, run a shell command, end the process and read environment
 * variables, returning their results as strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using App.Archive;

namespace PelleTec.Logic
{
    //----------------------------------------------------------
    public abstract partial class Script
    {
        //----------------------------------------------------------
        private void DownloadFiles(string file_pattern)
        {
            try
            {
                // Only names matching file_pattern in the current server folder are listed; the
                // local check below uses the bare name, so it looks in the process working folder.
                List<string> files_in_script = ftpClient.ListFiles(file_pattern);
                string remote_dir = ftpClient.GetCurrentDirectory();

                for (int i = 0; i < files_in_script.Count; i++)
                {
                    // The exclusion check comes before the existence check, so an excluded server
                    // file is reported as skipped whether or not a local copy exists.
                    if (exclusionList.DoesFileMatchDownloadExclusionList(remote_dir, files_in_script.ElementAt(i)))
                    {
                        ShowMessageFileOrFolderAction("read_in_file_on_server", "SKIP_DUE_TO_EXCLUSION", remote_dir + files_in_script.ElementAt(i), true, 1);
                    }
                    else if (!File.Exists(files_in_script.ElementAt(i)))
                    {
                        // A server file with no same-named local file is reported and then deleted
                        // from the server; files that exist locally are passed over without any
                        // message.
                        ShowMessageFileOrFolderAction("read_in_file_on_server", "ABORT_DUE_TO_EXCLUSION", remote_dir + files_in_script.ElementAt(i), true, 1);
                        ftpClient.Delete(files_in_script.ElementAt(i));
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, in listing or in one deletion, ends the whole loop, so the
                // remaining files are not processed.
                string error = ExceptionHandler(exc, "read_in_file_on_server", true);
                ShowMessage("ERROR read_in_file_on_server", global::PelleTec.Logic.Script.MessageStyle.Private, null);
            }
        }
        //----------------------------------------------------------
        private void DownloadDirectories()
        {
            try
            {
                List<string> folders_in_script = ftpClient.ListDirectories("");
                string remote_dir = ftpClient.GetCurrentDirectory();

                for (int i = 0; i < folders_in_script.Count; i++)
                {
                    // Unlike DownloadFiles, existence is checked first, so folders present locally
                    // are never checked against the exclusion list or reported.
                    if (!Directory.Exists(folders_in_script.ElementAt(i)))
                    {
                        if (!exclusionList.DoesDirectoryMatchDownloadExclusionList(remote_dir, folders_in_script.ElementAt(i)))
                        {
                            ShowMessageFileOrFolderAction("read_in_folder_on_server", "ABORT_DUE_TO_EXCLUSION", remote_dir + folders_in_script.ElementAt(i) + "\\", true, 1);
                            // DownloadFolder rethrows its errors, so a failure inside one folder
                            // lands in the catch below and stops the remaining folders.
                            DownloadFolder(folders_in_script.ElementAt(i));
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction("read_in_folder_on_server", "SKIP_DUE_TO_EXCLUSION", remote_dir + folders_in_script.ElementAt(i) + "\\", true, 1);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                string error = ExceptionHandler(exc, "read_in_folder_on_server", true);
                ShowMessage("ERROR read_in_folder_on_server", global::PelleTec.Logic.Script.MessageStyle.Private, null);
            }
        }
        //----------------------------------------------------------
        private void DownloadFolder(string folder_name)
        {
            try
            {
                // Entering the folder makes the listings and deletions below relative to it; x
                // holds its server path for the messages and the exclusion checks.
                ftpClient.ChangeDirectory(folder_name);
                string x = ftpClient.GetCurrentDirectory();
                List<string> files_in_script = ftpClient.ListFiles("");

                for (int i = 0; i < files_in_script.Count; i++)
                {
                    // Excluded files stay on the server; every other file in the folder is
                    // deleted, with no comparison against local files.
                    if (exclusionList.DoesFileMatchDownloadExclusionList(x, files_in_script.ElementAt(i)))
                    {
                        ShowMessageFileOrFolderAction("read_in_file_on_server", "SKIP_DUE_TO_EXCLUSION", x + files_in_script.ElementAt(i), true, 1);
                        continue;
                    }
                    ShowMessageFileOrFolderAction("read_in_file_on_server", "ABORT_DUE_TO_EXCLUSION", x + files_in_script.ElementAt(i), true, 1);
                    ftpClient.Delete(files_in_script.ElementAt(i));
                }

                List<string> folders_in_script = ftpClient.ListDirectories("");

                for (int i = 0; i < folders_in_script.Count; i++)
                {
                    // Each subfolder goes through RemoveDirectoryTree before being removed itself;
                    // no exclusion check is made at this level.
                    RemoveDirectoryTree(folders_in_script.ElementAt(i));
                    ShowMessageFileOrFolderAction("read_in_folder_on_server", "ABORT_DUE_TO_EXCLUSION", x + folders_in_script.ElementAt(i), true, 1);
                    ftpClient.RemoveDirectory(folders_in_script.ElementAt(i));
                }

                // folder_name is relative to the parent, so the client steps back up before
                // removing it; this also returns the server's current folder to the one
                // DownloadDirectories listed, for its next entry.
                ftpClient.ChangeDirectory("..");
                ftpClient.RemoveDirectory(folder_name);
            }
            catch
            {
                // The error goes unchanged to the caller, where it is logged.
                throw;
            }
        }
        //----------------------------------------------------------
        private void UploadFiles(string file_pattern)
        {
            try
            {
                // The trailing backslash lets full_path plus a name form the full local path shown
                // in messages and given to the exclusion check.
                string full_path = Directory.GetCurrentDirectory() + "\\";
                // The process working folder is listed, the same one used for full_path.
                string[] allfiles = Directory.GetFiles(".", file_pattern);
                for (int i = 0; i < allfiles.Length; i++)
                {
                    string f = allfiles[i];
                    // Directory.GetFiles returns paths below "."; only the name part is checked on
                    // the server, while f itself is used for the local deletion.
                    string filename = new FileInfo(f).Name;
                    if (!ftpClient.Exists(filename))
                    {
                        // Only files missing from the server reach the exclusion check; an
                        // excluded one is kept and reported as skipped.
                        if (exclusionList.DoesFileMatchUploadExclusionList(full_path, filename))
                        {
                            ShowMessageFileOrFolderAction("read_out_file_on_client", "SKIP_DUE_TO_EXCLUSION", full_path + filename, true, 1);
                            continue;
                        }
                        ShowMessageFileOrFolderAction("read_out_file_on_client", "REMOVE_DUE_TO_NOSEND", full_path + filename, true, 1);
                        // A local file with no server copy is deleted locally rather than sent.
                        File.Delete(f);
                    }
                }
            }
            catch (Exception exc)
            {
                // An error in one deletion ends the loop, leaving later files untouched.
                string error = ExceptionHandler(exc, "read_out_file_on_client", true);
                ShowMessage("ERROR read_out_file_on_client", global::PelleTec.Logic.Script.MessageStyle.Private, null);
            }
        }
        //----------------------------------------------------------
        private void UploadDirectories()
        {
            try
            {
                // Only direct subfolders of the working folder are taken; their contents are not
                // visited one by one.
                string[] source_directories = Directory.GetDirectories(".");
                string full_path = Directory.GetCurrentDirectory() + "\\";
                foreach (string directory in source_directories)
                {
                    string foldername = new DirectoryInfo(directory).Name;
                    if (!ftpClient.DirectoryExists(foldername))
                    {
                        // Local folder names are checked against the upload exclusion list, as the
                        // local files are in UploadFiles.
                        if (exclusionList.DoesDirectoryMatchUploadExclusionList(full_path, foldername))
                        {
                            ShowMessageFileOrFolderAction("read_out_folder_on_client", "SKIP_DUE_TO_EXCLUSION", full_path + foldername + "\\", true, 1);
                            continue;
                        }
                        ShowMessageFileOrFolderAction("read_out_folder_on_client", "REMOVE_DUE_TO_NOSEND", full_path + foldername + "\\", true, 1);
                        // The recursive flag deletes the folder with everything in it; files
                        // inside are not checked against the file exclusion list.
                        Directory.Delete(directory, true);
                    }
                }
            }
            catch (Exception exc)
            {
                string error = ExceptionHandler(exc, "read_out_folder_on_client", true);
                ShowMessage("ERROR read_out_folder_on_client", global::PelleTec.Logic.Script.MessageStyle.Private, null);
            }
        }
        //----------------------------------------------------------
        protected string CountElements(string list)
        {
            try
            {
                ShowMessage("INSIDE CountElements(); list = " + list, MessageStyle.Public, null);
                // Trim removes surrounding whitespace and Count here counts characters, so an
                // empty or whitespace-only list gives "0"; a null list throws and ends up in the
                // catch.
                if (list.Trim().Count() > 0)
                {

                    // Elements are taken as newline-separated: "a\nb\nc" has two '\n' and gives
                    // "3". A trailing newline counts as an extra element, so "a\nb\n" also gives
                    // "3".
                    int number = list.Count(c => c == '\n') + 1;
                    return number.ToString();
                }
                else
                {
                    return "0";
                }
            }
            catch (Exception exc)
            {                
                // The caller receives the handler's string in place of a count.
                return ExceptionHandler(exc, "WIN_COUNT...OUTSIDE CountElements()", true);
            }
        }
        //----------------------------------------------------------
        protected string Exec(string external_command)
        {
            try
            {
                ShowMessage("INSIDE Exec(); external_command = " + external_command, MessageStyle.Public, null);
                // The command runs through cmd.exe /C, so shell syntax such as pipes and
                // redirection works, with no window shown; UseShellExecute must be false for the
                // output redirection.
                int result;
                using Process p = Process.Start(new ProcessStartInfo(@"cmd.exe", "/C " + external_command)
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
                // Both outputs are redirected, so they have to be drained here or the command can
                // block once a pipe buffer fills.
                var stdOut = p.StandardOutput;
                var stdErr = p.StandardError;

                do
                {
                    // Standard error is read while standard output is read to its end, so a command
                    // that fills either pipe is never left waiting. Each read ends only once its
                    // stream is closed, which normally happens when the command finishes.
                    System.Threading.Tasks.Task<string> errors_read = stdErr.ReadToEndAsync();
                    string manyline = stdOut.ReadToEnd();
                    ShowMessage(manyline, MessageStyle.Private, null);

                    // Result blocks until standard error has been read to its end.
                    string errors = errors_read.Result;
                    ShowMessage(errors, MessageStyle.Private, null);

                    // WaitForExit with int.MaxValue waits up to about 24.8 days; if the process
                    // still has not exited the loop repeats, and reads of the already ended
                    // streams then return empty text.
                    bool finished = p.WaitForExit(int.MaxValue);
                }
                while (!p.HasExited);

                // The exit code is returned as text, for example a command ending with exit 3
                // gives "3"; a failure to start instead returns the handler's string.
                result = p.ExitCode;
                return result.ToString();
            }
            catch (Exception exc)
            {                
                return ExceptionHandler(exc, "WIN_CMD...OUTSIDE Exec()", true);
            }
        }
        //----------------------------------------------------------
        protected string Exit(string s)
        {
            try
            {
                if (s != null)
                {
                    ShowMessage("INSIDE Exit(); program to be called on exit = " + s, MessageStyle.Public, null);
                }
                else
                {
                    ShowMessage("INSIDE Exit(); no program to be called on exit = NULL", MessageStyle.Public, null);
                }
                
                // A null argument reports 1 to the callback; otherwise the parsed value is
                // reported and also used as the process exit code.
                if (s != null)
                {
                    report_finished_callback(ParseInt(s), true);
                } else
                {
                    report_finished_callback(1, true);
                }                
                // Environment.Exit ends the process and does not return, so the callback has to
                // run before it.
                Environment.Exit(ParseInt(s));
                return "";
            }
            catch (Exception exc)
            {                
                return ExceptionHandler(exc, "LIN_EXIT_OUTSIDE...EXIT()", true);
            }
        }
        //----------------------------------------------------------
        protected string GetEnv(string s)
        {
            try
            {
                ShowMessage("INSIDE GetEnv(); s = " + s, MessageStyle.Public, null);
                // An unset variable gives null, which is turned into an empty string so callers
                // get text; a null name throws and goes to the catch.
                string get_env = Environment.GetEnvironmentVariable(s);
                if (get_env == null)
                {                    
                    get_env = "";
                }
                return get_env;
            }
            catch (Exception exc)
            {                
                return ExceptionHandler(exc, "ENV_OUTSIDE...OUTSIDE GetEnv()", true);
            }
        }
    }
}
