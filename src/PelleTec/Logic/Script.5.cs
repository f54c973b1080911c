/*
 * Downloads and uploads single files over the script's FTP connection and registers exclusions
 * given in an older direction/path/filename form. GetFile2 and PutFile2 follow the same order:
 * echo the command, require a live connection, split the path with SeparatePath, save the current
 * directories, change into the target folder, skip the file if it matches the exclusion list,
 * transfer it, then restore the directories. Failures are turned into a return code by
 * ExceptionHandler. SplitPath splits a path at its last separator.
 */
using System;
using System.IO;
using System.Linq;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        protected string GetFile2(string remote_file, string local_file)
        {
            // Both start empty so the catch block can tell whether they were captured before the
            // failure. Only non-empty values are restored.
            string wd = ""; string currentRemoteDir = "";
            #region Try - catch block
            try
            {
                string[] arguments = {
                    FtpScriptCommandList.GET,
                    remote_file,
                    FtpScriptArguments.TO,
                    local_file,
                    FtpScriptArguments.NONE
                };
                ShowMessage(string.Concat(arguments), MessageStyle.DebugScriptFile, null);
                #region if(isConnected)
                // A missing connection is thrown rather than returned, so it reaches
                // ExceptionHandler below with the NOT_CONNECTED code.
                if (ftpClient.IsConnected())
                {
                }
                else
                {
                    throw new PelleTecCommandException
                    {
                        error_message = Localization.PleaseConnectAndTryAgain,
                        error_code = ReturnCode.NOT_CONNECTED
                    };
                }
                #endregion
                #region Get the folder and the file name from the path
                string directory; string filename;
                SeparatePath(remote_file, out directory, out filename);
                #endregion

                // This is read before any ChangeDirectory call, so the server's working directory
                // can be put back on success or on error.
                currentRemoteDir = ftpClient.GetCurrentDirectory();

                wd = Directory.GetCurrentDirectory() + @"\";

                // An empty directory part means the filename is taken relative to the current
                // remote folder.
                if (directory.Length > 0) ftpClient.ChangeDirectory(directory);

                #region if(filename doesnt match download exclusion list)
                if (!exclusionList.DoesFileMatchDownloadExclusionList(directory, filename))
                {
                    ShowMessageFileOrFolderAction(FtpScriptCommandList.GET, "", directory + filename, true, 1);
                    // The remote modification time is optional. If the server call throws, the
                    // exception is swallowed and null is passed to Download.
                    DateTime? lastHopefullyWrite = null;
                    try
                    {
                        lastHopefullyWrite = ftpClient.GetModifiedTime(filename);
                    }
                    catch { }

                    ftpClient.Download(filename, local_file, lastHopefullyWrite);

                }
                else
                {
                    // An excluded file is reported, not transferred, and the method still returns
                    // SUCCESS.
                    ShowMessageFileOrFolderAction(Localization.Ignored, ReturnCode.FILENAME_MATCHES_DOWNLOAD_EXCLUSION, directory + filename, true, 0);
                }
                #endregion

                ftpClient.ChangeDirectory(currentRemoteDir);

                return ReturnCode.SUCCESS;
            }
            catch (Exception e)
            {
                // Restoring the directories is best effort. Any exception raised here is dropped
                // so the original exception is the one handled.
                try
                {
                    if (wd.Length > 0) System.IO.Directory.SetCurrentDirectory(wd);
                    if (currentRemoteDir.Length > 0) ftpClient.ChangeDirectory(currentRemoteDir);
                }
                catch { }
                // The string that ExceptionHandler returns becomes this method's return code.
                return ExceptionHandler(e, Localization.FileDownloadError, true);
            }
            #endregion
        }

        protected string PutFile2(string local_file, string remote_file)
        {
            string wd = ""; string currentRemoteDir = "";
            #region Try - catch block
            try
            {
                string[] arguments = {
                    FtpScriptCommandList.PUT,
                    local_file,
                    FtpScriptArguments.TO,
                    remote_file,
                    FtpScriptArguments.NONE
                };
                ShowMessage(string.Concat(arguments), MessageStyle.DebugScriptFile, null);
                #region if(isConnected)
                if (ftpClient.IsConnected())
                {
                }
                else
                {
                    throw new PelleTecCommandException
                    {
                        error_message = Localization.PleaseConnectAndTryAgain,
                        error_code = ReturnCode.NOT_CONNECTED
                    };
                }
                #endregion
                #region Get the folder and the file name from the path

                string local_directory; string local_filename;
                SeparatePath(local_file, out local_directory, out local_filename);

                string remote_directory; string remote_filename;
                SeparatePath(remote_file, out remote_directory, out remote_filename);

                #endregion

                currentRemoteDir = ftpClient.GetCurrentDirectory();

                wd = Directory.GetCurrentDirectory() + @"\";

                if (remote_directory.Length > 0) ftpClient.ChangeDirectory(remote_directory);
                // Changing the local directory makes local_filename resolve inside local_directory
                // at the next steps. The remote folder is changed the same way just above.
                if (local_directory.Length > 0) System.IO.Directory.SetCurrentDirectory(local_directory);

                #region if(filename doesnt match upload exclusion list)
                if (!exclusionList.DoesFileMatchUploadExclusionList(local_directory, local_filename))
                {
                    ShowMessageFileOrFolderAction(FtpScriptCommandList.PUT, "", local_directory + local_filename, true, 1);

                    // The local last-write time is passed to Upload together with the file.
                    DateTime modified = System.IO.File.GetLastWriteTime(local_filename);
                    ftpClient.Upload(local_filename, remote_filename, modified);
                }
                else
                {
                    ShowMessageFileOrFolderAction(Localization.Ignored, ReturnCode.FILENAME_MATCHES_UPLOAD_EXCLUSION, local_directory + local_filename, true, 0);
                }
                #endregion

                ftpClient.ChangeDirectory(currentRemoteDir);
                // Both working directories are put back in the reverse of the order they were
                // changed.
                Directory.SetCurrentDirectory(wd);

                return ReturnCode.SUCCESS;
            }
            catch (Exception e)
            {
                try
                {
                    if (wd.Length > 0) System.IO.Directory.SetCurrentDirectory(wd);
                    if (currentRemoteDir.Length > 0) ftpClient.ChangeDirectory(currentRemoteDir);
                }
                catch { }
                return ExceptionHandler(e, Localization.FileUploadError, true);
            }
            #endregion
        }

        /// <summary>
        /// Converts the older direction/path/filename form into a single path for AddExclusion. A
        /// path that is empty or whitespace-only adds the bare filename.
        /// </summary>
        protected string LegacyAddExclusion(ExclusionListSide direction, string filename, string path)
        {
            #region Try - Catch block
            try
            {
                if (direction == ExclusionListSide.REMOTE)
                {
                    if (path.Trim().Length > 0)
                    {
                        // A remote path goes through NormalizePath before filename is appended.
                        AddExclusion(Location.REMOTE, NormalizePath(path) + filename);
                    }
                    else
                    {
                        string toDisplay = AddExclusion(Location.REMOTE, filename);
                    }
                }
                else
                {
                    if (path.Trim().Length > 0)
                    {
                        // A local path gets LOCAL_FOLDERSEPARATOR appended and then goes through
                        // NormalizeAddress, so the filename is joined after a separator.
                        string toDisplay = AddExclusion(Location.LOCAL, NormalizeAddress(path + LOCAL_FOLDERSEPARATOR) + filename);
                    }
                    else
                    {
                        string toDisplay = AddExclusion(Location.LOCAL, filename);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from AddExclusion or normalization is reported as an unrecognised
                // script command.
                return ExceptionHandler(e, Localization.PleaseUseRecognizableScriptCommand, true);
            }
            #endregion
            return ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Splits path into the part up to and including its last separator and the remainder.
        /// Either separator constant counts.
        /// </summary>
        private void SplitPath(string path, out string directory, out string fileName, out bool endsWithSeparator)
        {
            string trimmed = path.Trim();
            // Last() throws InvalidOperationException when the trimmed path is empty, so an empty
            // or whitespace-only path raises before any split.
            char lastChar = trimmed.Last();
            if (lastChar == PG_PathSeparator || lastChar == NG_PathSeparator)
            {
                endsWithSeparator = true;
                // All trailing separators are removed and the flag records that they were there.
                // For example, if '/' is one separator, "a/b/" becomes "a/b" with
                // endsWithSeparator true, giving directory "a/" and fileName "b".
                trimmed = trimmed.TrimEnd(PG_PathSeparator, NG_PathSeparator);
            }
            else
            {
                endsWithSeparator = false;
            }
            int length = trimmed.Length;
            int splitIndex = 0;
            // Each separator found moves splitIndex past it, so the loop ends with the index after
            // the last separator. With '/' as a separator, "a/b/c.txt" gives splitIndex 4.
            for (int i = 0; i < length; i += 1)
            {
                if (trimmed[i] != PG_PathSeparator)
                {
                    if (trimmed[i] != NG_PathSeparator)
                    {
                        continue;
                    }
                }
                splitIndex = i + 1;
            }
            // With no separator, splitIndex stays 0: directory is "" and fileName is the whole
            // trimmed path.
            directory = trimmed.Substring(0, splitIndex);
            fileName = trimmed.Substring(splitIndex);
        }
    }
}
