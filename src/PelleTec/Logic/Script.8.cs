/*
 * Synchronizes a local directory with a remote one through the shared ftpClient, for each of the
 * four SyncMethod cases. Sync shows a progress message, checks the connection and both
 * directories, gets a clock offset, then points the process working directory and the FTP current
 * directory at the two roots before calling UploadDirectory or DownloadDirectory with that offset.
 * Both directories are put back afterwards, on success and on failure, and a failure is turned
 * into the returned string by ExceptionHandler. MeasureClockOffset estimates server time minus
 * local time by uploading a temporary file and reading back its server modification time.
 */
using System;
using System.IO;

using App.Archive;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        #region utility methods

        /// <summary>
        /// Returns Resource.EMPTY on success, otherwise whatever ExceptionHandler returns; no
        /// exception leaves this method. A null wildcard fails at its first Length check and takes
        /// the same error path.
        /// </summary>
        protected string Sync(string local_dir, string remote_dir, SyncMethod method, bool subdirs, string wildcard)
        {
            // Empty strings mean "not captured yet"; the catch block restores the remote directory
            // only when old_ftp_dir has been filled in.
            string old_ftp_dir = "";
            string curr_dir = "";
            try
            {
                // Captured before any directory change so both exit paths can restore it.
                curr_dir = Directory.GetCurrentDirectory() + "/";
                #region assemble message

                // The four conditions are mutually exclusive, so exactly one assigns msg, choosing
                // the suffix from subdirs and from whether a wildcard was given.
                string msg = "";
                if (subdirs && wildcard.Length > 0)
                {
                    msg = Resource.SYNC_WITH_SUBDIRECTORIES + local_dir + Resource.TO + remote_dir + Resource.SYNC_WITH_SUBDIRECTORIES_WITH_WILDCARD + wildcard + Resource.DOTTED_AND_UNDERLINED;
                }
                if (!subdirs && wildcard.Length > 0)
                {
                    msg = Resource.SYNC_WITH_SUBDIRECTORIES + local_dir + Resource.TO + remote_dir + Resource.SYNC_WITHOUT_SUBDIRECTORIES_WITH_WILDCARD + wildcard + Resource.DOTTED_AND_UNDERLINED;
                }
                if (subdirs && wildcard.Length == 0)
                {
                    msg = Resource.SYNC_WITH_SUBDIRECTORIES + local_dir + Resource.TO + remote_dir + Resource.SYNC_WITH_SUBDIRECTORIES_AND_ALL_FILES;
                }
                if (!subdirs && wildcard.Length == 0)
                {
                    msg = Resource.SYNC_WITH_SUBDIRECTORIES + local_dir + Resource.TO + remote_dir + Resource.SYNC_WITHOUT_SUBDIRECTORIES_AND_ALL_FILES;
                }

                string method_text = "";
                switch (method)
                {
                    case SyncMethod.DOWNLOAD:
                        { method_text = Resource.REMOTE_DOWNLOAD; break; }
                    case SyncMethod.DOWNLOAD_DELETE:
                        { method_text = Resource.REMOTE_DOWNLOAD_MOVE; break; }
                    case SyncMethod.UPLOAD:
                        { method_text = Resource.REMOTE_UPLOAD; break; }
                    case SyncMethod.UPLOAD_DELETE:
                        { method_text = Resource.REMOTE_UPLOAD_MOVE; break; }
                }

                // The method text fills the COMMAND_METHOD placeholder; a SyncMethod outside the
                // four cases leaves method_text empty.
                msg = msg.Replace(Resource.COMMAND_METHOD, method_text);
                ShowMessage(msg, MessageStyle.NORMAL);

                #endregion

                #region preparation

                //save the dir
                if (!ftpClient.IsConnected())
                {
                    throw new PelleTecCommandException() { error_message = Resource.ERROR_NOT_CONNECTED, error_code = ExitCode.FATAL_ERROR };
                }
                // Saved before ChangeDirectory(remote_dir) below so the caller's remote location
                // can be restored.
                old_ftp_dir = ftpClient.GetCurrentDirectory();

                string wildcard_string;
                // An empty wildcard means all files, e.g. "" becomes "*" while "*.txt" passes
                // through unchanged.
                if (wildcard.Length == 0)
                {
                    wildcard_string = "*";
                }
                else
                {
                    wildcard_string = wildcard;
                }
                if (!ftpClient.IsConnected())
                {
                    throw new PelleTecCommandException() { error_message = Resource.ERROR_NOT_CONNECTED, error_code = ExitCode.FATAL_ERROR };
                }
                ShowMessage(Resource.STATUS_COLLECTING_INFO, MessageStyle.DETAIL);

                TimeSpan difference;
                // MeasureClockOffset uploads into the remote directory that is current at this
                // point, which is still old_ftp_dir because the switch to remote_dir happens
                // later.
                if (!autoOverwrite)
                {
                    difference = MeasureClockOffset();
                }
                else
                {
                    // use the configured time difference instead of measuring it on the server
                    difference = new TimeSpan(0, 0, clockDiffSeconds);
                }
                
                
                // Truncate drops the fraction toward zero, e.g. -3.7 seconds is shown as -3.
                ShowMessage(Resource.STATUS_TIME_DIFFERENCE + Math.Truncate(difference.TotalSeconds).ToString() + Resource.STATUS_TIME_DIFFERENCE_END, MessageStyle.QUIET);

                // Both directories are checked before either current directory is changed.
                if (!Directory.Exists(local_dir))
                {
                    throw new PelleTecCommandException() { error_message = Resource.ERROR_LOCAL_DIR_NOT_FOUND + local_dir + Resource.ERROR_AT_LINE_X_0, error_code = ExitCode.FATAL_ERROR };
                }
                if (!ftpClient.DirectoryExists(remote_dir))
                {
                    throw new PelleTecCommandException() { error_message = Resource.ERROR_REMOTE_DIR_NOT_FOUND + remote_dir + Resource.ERROR_AT_LINE_X_0, error_code = ExitCode.FATAL_ERROR };
                }

                // UploadDirectory and DownloadDirectory receive no paths, so they work relative to
                // these two current directories, which must be set first.
                Directory.SetCurrentDirectory(local_dir);
                ftpClient.ChangeDirectory(remote_dir);

                #endregion

                #region do it

                switch (method)
                {
                    case SyncMethod.UPLOAD:
                        {
                            string msg2 = Resource.SYNC_UPLOADING + remote_dir + Resource.SYNC_TO + local_dir + Resource.SYNC_MESSAGE_END;
                            if (!subdirs) { msg2 += Resource.SYNC_WITHOUT_SUBDIRS; }
                            ShowMessage(msg2, MessageStyle.NORMAL);

                            // The third argument is false here and true in UPLOAD_DELETE; that
                            // flag is the only difference between the two calls.
                            UploadDirectory(subdirs, wildcard_string, false, difference);
                            break;
                        }
                    case SyncMethod.UPLOAD_DELETE:
                        {
                            string msg2 = Resource.SYNC_UPLOADING + remote_dir + Resource.SYNC_TO + local_dir + Resource.SYNC_MESSAGE_END;
                            if (!subdirs) { msg2 += Resource.SYNC_WITHOUT_SUBDIRS; }
                            msg2 += Resource.SYNC_UPLOAD_MOVE_FILES;
                            ShowMessage(msg2, MessageStyle.NORMAL);

                            UploadDirectory(subdirs, wildcard_string, true, difference);
                            break;
                        }
                    case SyncMethod.DOWNLOAD:
                        {
                            string msg2 = Resource.SYNC_DOWNLOADING + local_dir + Resource.SYNC_TO + remote_dir + Resource.SYNC_MESSAGE_END;
                            if (!subdirs) { msg2 += Resource.SYNC_DOWNLOAD_WITHOUT_SUBDIRS; }
                            ShowMessage(msg2, MessageStyle.NORMAL);

                            // As with uploads, false here versus true in DOWNLOAD_DELETE is the
                            // only difference between the paired calls.
                            DownloadDirectory(subdirs, wildcard_string, false, difference);
                            break;
                        }
                    case SyncMethod.DOWNLOAD_DELETE:
                        {
                            string msg2 = Resource.SYNC_DOWNLOADING + local_dir + Resource.SYNC_TO + remote_dir + Resource.SYNC_MESSAGE_END;
                            if (!subdirs) { msg2 += Resource.SYNC_WITHOUT_SUBDIRS; }
                            msg2 += Resource.SYNC_DOWNLOAD_MOVE_FILES;
                            ShowMessage(msg2, MessageStyle.NORMAL);

                            DownloadDirectory(subdirs, wildcard_string, true, difference);
                            break;
                        }
                }

                #endregion

                // Reached only when nothing threw; the catch block below does the same restoration
                // on failure.
                ftpClient.ChangeDirectory(old_ftp_dir);
                Directory.SetCurrentDirectory(curr_dir);
            }
            catch (Exception exc)
            {
                // Restoration has its own empty catch so a failure while resetting cannot replace
                // the original exception handed to ExceptionHandler; if curr_dir was never
                // captured, SetCurrentDirectory("") throws and is swallowed here.
                try
                {
                    //first reset the directory if modified
                    Directory.SetCurrentDirectory(curr_dir);
                    if (old_ftp_dir.Length > 0)
                        ftpClient.ChangeDirectory(old_ftp_dir);
                }
                catch { }

                return this.ExceptionHandler(exc, Resource.ERROR_SYNC, true);
            }
            return Resource.EMPTY;
        }

        /// <summary>
        /// Positive results mean the server clock is ahead, e.g. a server modification time of
        /// 12:00:05 read at local 12:00:00 gives +5 seconds. It leaves no file behind unless
        /// cleanup fails.
        /// </summary>
        private TimeSpan MeasureClockOffset()
        {
            // GetTempFileName already creates the file; it is split into directory and bare name
            // because Upload is given only the name, resolved against the working directory.
            string temp_file = Path.GetTempFileName();
            string temp_dir = Path.GetDirectoryName(temp_file);
            string temp_filename = Path.GetFileName(temp_file);

            ShowMessage(Resource.STATUS_TEMP_FILE_NAME + temp_file, MessageStyle.DETAIL);
            ShowMessage(Resource.STATUS_TEMP_FILE_DIR + temp_dir, MessageStyle.DETAIL);
            ShowMessage(Resource.STATUS_TEMP_FILE_NAME_ONLY + temp_filename, MessageStyle.DETAIL);

            // create a temporary file and upload it to get the server modification time;
            // the difference between this info and ours will be measured
            StreamWriter sw = File.CreateText(temp_file);
            sw.WriteLine(Resource.STATUS_TEMP_FILE_WRITES_LIKE);
            sw.Close();

            string current_local_dir = Directory.GetCurrentDirectory();
            // Switched so the bare temp_filename resolves to the temp file, then switched back
            // right after the upload.
            Directory.SetCurrentDirectory(temp_dir);

            ftpClient.Upload(temp_filename, null, null);
            Directory.SetCurrentDirectory(current_local_dir);

            // Read using the same bare name, so it refers to the copy just uploaded into the
            // current remote directory.
            DateTime server_modification_time = ftpClient.GetModifiedTime(temp_filename);
            // Taken immediately after the server read so the two times are as close together as
            // possible.
            DateTime local_time = DateTime.Now;

            ShowMessage(Resource.STATUS_TEMP_FILE_SERVER_MOD_TIME + server_modification_time.ToLongTimeString(), MessageStyle.DETAIL);
            ShowMessage(Resource.STATUS_TEMP_FILE_CURRENT_LOCAL_TIME + local_time.ToLongTimeString(), MessageStyle.DETAIL);

            // Cleanup errors are only reported at DETAIL level; the measured offset is still
            // returned.
            try
            {
                // then delete it
                File.Delete(temp_file);
                ftpClient.Delete(temp_filename);
            }
            catch (Exception exc)
            {
                ShowMessage(Resource.ERROR_CLEANING_TEMP_FILE_NOT_FATAL + exc.Message, MessageStyle.DETAIL);
            }

            // The local time read with the server time is used, so the time spent deleting is not
            // included in the result.
            return server_modification_time - local_time;
        }
        #endregion
    }
}
