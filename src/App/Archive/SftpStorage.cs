/*
 * Wraps an SFTP client behind the StorageBackend operations for connecting, transferring files,
 * listing, and managing remote files and directories. The constructor configures a single client
 * object and subscribes to its events, and every later call reuses that one connection.
 * Authenticate must succeed first, because nearly every other public method checks the live
 * connection and throws an ArchiveException with its own numeric code when it is absent. Failures
 * of any kind are passed through TranslateException before they leave a method. Transfers report
 * progress through the throttled progress handler, and the transfer and existence methods reset
 * Progress to zeros when they finish.
 */
namespace App.Archive
{
    /// <summary>
    /// Class for transferring data via SSH File Transfer Protocol (SFTP).
    /// </summary>
    partial class SftpStorage : StorageBackend
    {
        /// <summary>
        /// Set to an empty string by the constructor and not otherwise read or written in this
        /// class body.
        /// </summary>
        protected string DefaultDirectory;
        #region Private Fields
        /// <summary>
        /// The host, user, password and key file path are recorded by Authenticate on every call,
        /// before the connection attempt, so they keep the latest values even when that login
        /// fails.
        /// </summary>
        private string hostName;
        private string userName;
        private string password;
        private string privateKeyFile;
        /// <summary>
        /// Written by GetCurrentDirectory, which always adds a trailing slash, and by
        /// ChangeDirectory, which stores the server's path as returned, so its form depends on
        /// which of the two ran last.
        /// </summary>
        private string currentDirectory;
        /// <summary>
        /// Holds the key loaded by Authenticate when a key file is given; it keeps the previous key
        /// when a later login uses only a password.
        /// </summary>
        private Rebex.Net.SshPrivateKey privateKey;
        /// <summary>
        /// The one client instance created in the constructor and shared by every operation, so its
        /// connection state decides whether calls succeed.
        /// </summary>
        private Rebex.Net.Sftp sftp;
        /// <summary>
        /// The last time the transfer progress was reported.
        /// </summary>
        private System.DateTime lastProgressReport;
        /// <summary>
        /// Determines how often transfer progress is reported.
        /// </summary>
        private System.TimeSpan progressReportInterval;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SftpStorage"/> class.
        /// </summary>
        public SftpStorage()
        {
            DefaultDirectory = "";
            hostName = "";
            userName = "";
            password = "";
            privateKeyFile = "";
            currentDirectory = "";

            // Starting from the current time means a progress event at a partial position within
            // the first 500 ms is held back; events at zero bytes or at completion still go
            // through.
            lastProgressReport = System.DateTime.Now;
            // 500 milliseconds between progress reports: with events at 0, 200 and 600 ms, the
            // first is reported because zero bytes were sent, the second is skipped, and the third
            // is reported because more than 500 ms have passed.
            progressReportInterval = new System.TimeSpan(0, 0, 0, 0, 500);

            sftp = new Rebex.Net.Sftp();
            sftp.Settings.UseLargeBuffers = false;
            // 30000 ms, the same value SetTimeout(30) would produce.
            sftp.Timeout = 30000;
            // UTF-8 is used for the names exchanged with the server, so non-ASCII file names
            // round-trip as UTF-8.
            sftp.Encoding = System.Text.Encoding.UTF8;

            // The traversing and problem handlers are empty, so those events are received but have
            // no effect; progress, command and response events drive Progress and LogMessage.
            sftp.ProblemDetected += OnProblemDetected;
            sftp.Traversing += OnTraversing;
            sftp.TransferProgressChanged += OnTransferProgressChanged;
            sftp.ResponseRead += OnResponseRead;
            sftp.CommandSent += OnCommandSent;
        }

        /// <summary>
        /// Forwards each command the client sends to LogMessage with a "CMD --&gt; " prefix, doing
        /// nothing when no logger is attached.
        /// </summary>
        private void OnCommandSent(object sender, Rebex.Net.SftpCommandSentEventArgs e)
        {
            if (LogMessage != null)
            {
                LogMessage("CMD --> " + e.Command);
            }
        }

        /// <summary>
        /// Forwards each server response to LogMessage with an "S --- " prefix, so a log
        /// interleaves commands and responses in the order the client raises them.
        /// </summary>
        private void OnResponseRead(object sender, Rebex.Net.SftpResponseReadEventArgs e)
        {
            if (LogMessage != null)
            {
                LogMessage("S --- " + e.Response);
            }
        }

        /// <summary>
        /// Connects and logs in, choosing the login form from which credentials are non-null:
        /// password only, key file only, or both together. Returns true only when no exception
        /// occurs. Any failure, including the ArchiveExceptions thrown here, leaves through
        /// TranslateException.
        /// </summary>
        public override bool Authenticate(string host, string user, string pass, string keyFile)
        {
            try
            {
                hostName = host;
                userName = user;
                password = pass;
                privateKeyFile = keyFile;

                // Dropping an existing session first lets Authenticate be called again to switch
                // hosts or users on the same client.
                if (sftp.IsConnected)
                {
                    sftp.Disconnect();
                }

                // The network connection is opened before the credentials are checked, so a null
                // user or missing secret is reported only after the connection attempt has
                // succeeded.
                sftp.Connect(host, DefaultTimeout);

                if (user == null)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1,
                        Details = "Expected username."
                    };
                }

                if (pass != null && keyFile == null)
                {
                    sftp.Login(user, pass);
                }
                else if (pass == null && keyFile != null)
                {
                    // The key file is loaded with a null passphrase, so only keys that open
                    // without a passphrase get past this step.
                    Rebex.Net.SshPrivateKey key = new Rebex.Net.SshPrivateKey(keyFile, null);
                    privateKey = key;
                    sftp.Login(user, key);
                }
                else if (pass != null && keyFile != null)
                {
                    // With both a password and a key, the server receives both credentials in one
                    // login call.
                    Rebex.Net.SshPrivateKey key = new Rebex.Net.SshPrivateKey(keyFile, null);
                    privateKey = key;
                    sftp.Login(user, pass, key);
                }
                else if (pass == null && keyFile == null)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2,
                        Details = "Expected password or private key."
                    };
                }
            }
            catch (System.Exception e)
            {
                throw TranslateException(e);
            }

            return true;
        }

        /// <summary>
        /// Unlike Authenticate, this throws code 3 when there is no connection instead of doing
        /// nothing, so callers that are unsure of the state should check IsConnected first.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 3,
                        Details = "Not connected."
                    };
                }

                sftp.Disconnect();
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        /// <summary>
        /// Reports false rather than throwing if reading the client's state fails.
        /// </summary>
        public override bool IsConnected()
        {
            try
            {
                return sftp.IsConnected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Takes seconds and stores milliseconds: 30 becomes 30000, while any value below 10,
        /// including zero and negative values, sets the timeout to 0.
        /// </summary>
        public override void SetTimeout(int seconds)
        {
            if (seconds < 10)
            {
                sftp.Timeout = 0;
            }
            else
            {
                sftp.Timeout = seconds * 1000;
            }
        }

        private bool SupportsResume()
        {
            return false;
        }

        /// <summary>
        /// Fetches one remote file into the process's current directory when localFile is null, or
        /// to the exact localFile path otherwise, then optionally stamps the local copy with
        /// modifiedTime.
        /// </summary>
        public override void Download(string remoteFile, string localFile = null, System.DateTime? modifiedTime = null)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 4,
                        Details = "Not connected."
                    };
                }

                // A null remoteFile fails here with a NullReferenceException, which is then passed
                // through TranslateException like any other error.
                if (remoteFile.Length == 0)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 13,
                        Details = "Remote filename can not be empty string."
                    };
                }

                if (remoteFile.IndexOf('|') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 14,
                        Details = "Remote filename can not be empty string."
                    };
                }

                if (localFile == null)
                {
                    // Without a local name, the file keeps its remote name inside the current
                    // working directory and overwrites any existing file there.
                    sftp.Download(remoteFile, System.IO.Directory.GetCurrentDirectory(), Rebex.IO.TraversalMode.TopDirectoryOnly, Rebex.IO.TransferMethod.Copy, Rebex.IO.ActionOnExistingFiles.OverwriteAll);
                }
                else
                {
                    sftp.GetFile(remoteFile, localFile);
                }

                try
                {
                    if (modifiedTime.HasValue)
                    {
                        if (modifiedTime.HasValue)
                        {
                            // When localFile is null, remoteFile is used as a path relative to the
                            // working directory, which matches where the download above placed the
                            // file only if remoteFile is a plain name.
                            System.IO.File.SetLastWriteTime(localFile ?? remoteFile, modifiedTime.Value);
                            System.IO.File.SetCreationTime(localFile ?? remoteFile, modifiedTime.Value);
                        }
                    }
                }
                catch
                {
                }
            }
            catch (System.Exception ex)
            {
                if (Progress != null)
                {
                    // On failure Progress is reset twice, once here and again in the finally
                    // block.
                    Progress(0L, 0L, 0L);
                }
                throw TranslateException(ex);
            }
            finally
            {
                if (Progress != null)
                {
                    Progress(0L, 0L, 0L);
                }
            }
        }

        /// <summary>
        /// Sends a local file to remoteFile, or to the same path as localFile when remoteFile is
        /// null or whitespace, after rejecting empty names, '|', '*' and a missing local file.
        /// </summary>
        public override void Upload(string localFile, string remoteFile = null, System.DateTime? modifiedTime = null)
        {
            try
            {
                // Example: Upload("data.bin", "  ") trims the remote name to nothing, so
                // remotePath becomes "data.bin".
                string remotePath = ((remoteFile != null && remoteFile.Trim().Length > 0) ? remoteFile : localFile);

                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 16,
                        Details = "Not connected."
                    };
                }

                // Names made only of whitespace are rejected here even when remoteFile fell back
                // to localFile.
                if (remotePath.Trim().Length == 0 || localFile.Trim().Length == 0)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 17,
                        Details = "Remote and local file can not be empty string."
                    };
                }

                if (remotePath.IndexOf('|') != -1 || localFile.IndexOf('|') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 18,
                        Details = "Remote and local file can not contain '|'."
                    };
                }

                if (remotePath.IndexOf('*') != -1 || localFile.IndexOf('*') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 19,
                        Details = "Remote and local file can not contain wildcards."
                    };
                }

                // Checked locally before any transfer starts, so a missing file produces code 20
                // without any traffic to the server.
                if (!System.IO.File.Exists(localFile))
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 20,
                        Details = "Local file '" + localFile + "' not found."
                    };
                }

                sftp.PutFile(localFile, remotePath);

                try
                {
                    // Setting the remote time happens after the upload, and any error from it is
                    // ignored, so a server that refuses time changes still yields a successful
                    // upload.
                    if (modifiedTime.HasValue && modifiedTime != null)
                    {
                        sftp.SetFileDateTime(remotePath, modifiedTime.Value);
                    }
                }
                catch
                {
                }
            }
            catch (System.Exception ex)
            {
                if (Progress != null)
                {
                    Progress(0L, 0L, 0L);
                }
                throw TranslateException(ex);
            }
            finally
            {
                if (Progress != null)
                {
                    Progress(0L, 0L, 0L);
                }
            }
        }

        /// <summary>
        /// Returns whether specified filename is matched against specified mask.
        /// </summary>
        private bool MatchesMask(string fileName, string mask)
        {
            // Turns a wildcard mask into an anchored, case-insensitive pattern: everything is
            // escaped first, then "*" matches any run of characters and "?" exactly one. Example:
            // "*.txt" becomes "^.*\.txt$", matching "A.TXT" but not "a.txt.bak"; "a?.log" becomes
            // "^a.\.log$". A new Regex is built on every call.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(mask).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.IsMatch(fileName);
        }

        public override void SetRetryCount(int value)
        {
            try
            {
                sftp.MaxUploadSpeed = value;
                sftp.MaxDownloadSpeed = value;
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        /// <summary>
        /// Looks for a regular file in the current remote directory whose name equals fileName
        /// exactly; subdirectory paths are not searched.
        /// </summary>
        public override bool Exists(string fileName)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 21,
                        Details = "Not connected."
                    };
                }

                if (fileName.Length == 0)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 26,
                        Details = "File mask can not be empty string."
                    };
                }

                if (fileName.IndexOf('|') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 27,
                        Details = "File mask can not be empty string."
                    };
                }

                if (fileName.IndexOf('*') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 28,
                        Details = "Remote and local file can not be empty string."
                    };
                }

                // The whole directory listing is fetched, then scanned until the first match.
                using (System.Collections.Generic.IEnumerator<Rebex.Net.SftpItem> enumerator = sftp.GetList().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Rebex.Net.SftpItem item = enumerator.Current;
                        // Equals here is ordinal and case-sensitive, unlike the mask matching in
                        // ListFiles, so "Data.TXT" does not find "data.txt".
                        if (item.IsFile && item.Name.Equals(fileName))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (System.Exception ex)
            {
                if (Progress != null)
                {
                    Progress(0L, 0L, 0L);
                }
                throw TranslateException(ex);
            }
            finally
            {
                if (Progress != null)
                {
                    Progress(0L, 0L, 0L);
                }
            }
        }

        public override void Delete(string path)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 34,
                        Details = "Not connected."
                    };
                }

                sftp.DeleteFile(path);
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        /// <summary>
        /// Returns the remote file length in bytes; errors propagate through TranslateException
        /// instead of returning the 0 initial value.
        /// </summary>
        public override long GetSize(string path)
        {
            long size = 0L;
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 37,
                        Details = "Not connected."
                    };
                }

                size = sftp.GetFileLength(path);
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }

            return size;
        }

        public override void Rename(string oldName, string newName)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 39,
                        Details = "Not connected."
                    };
                }

                sftp.Rename(oldName, newName);
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        public override System.DateTime GetModifiedTime(string path)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 41,
                        Details = "Not connected."
                    };
                }

                return sftp.GetFileDateTime(path);
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        public override void SetModifiedTime(string path, System.DateTime time)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 43,
                        Details = "Not connected."
                    };
                }

                sftp.SetFileDateTime(path, time);
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        /// <summary>
        /// Lists plain file names, without paths, in the current remote directory. A null or empty
        /// mask returns every file; otherwise names are filtered with MatchesMask.
        /// </summary>
        public override System.Collections.Generic.List<string> ListFiles(string mask = "")
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 45,
                        Details = "Not connected."
                    };
                }

                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

                using (System.Collections.Generic.IEnumerator<Rebex.Net.SftpItem> enumerator = sftp.GetList().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Rebex.Net.SftpItem current = enumerator.Current;
                        if (current.IsFile && (mask == null || mask.Length <= 0 || MatchesMask(current.Name, mask)))
                        {
                            list.Add(current.Name);
                        }
                    }
                }

                return list;
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        /// <summary>
        /// Reads the server's current directory and normalises it to end in '/', so "/home/u" is
        /// returned and cached as "/home/u/" while "/" stays "/".
        /// </summary>
        public override string GetCurrentDirectory()
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 47,
                        Details = "Not connected."
                    };
                }

                string text = sftp.GetCurrentDirectory();
                // Last throws InvalidOperationException when the server returns an empty path, and
                // that exception is passed through TranslateException.
                if (System.Linq.Enumerable.Last(text) != '/')
                {
                    text += "/";
                }

                currentDirectory = text;
                return text;
            }
            catch (System.Exception e)
            {
                throw TranslateException(e);
            }
        }

        public override void ChangeDirectory(string directory)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 48,
                        Details = "Not connected."
                    };
                }

                // The cached directory is taken from the server after the change, so relative
                // arguments such as ".." are stored in resolved form.
                sftp.ChangeDirectory(directory);
                currentDirectory = sftp.GetCurrentDirectory();
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        public override void CreateDirectory(string directory)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 49,
                        Details = "Not connected."
                    };
                }

                // The path returned by the client is stored in a local variable and not used
                // further.
                string createdPath = sftp.CreateDirectory(directory);
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        public override void RemoveDirectory(string directory)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 50,
                        Details = "Not connected."
                    };
                }

                sftp.RemoveDirectory(directory);
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        /// <summary>
        /// Delegates to the client, so whether relative paths are resolved against the current
        /// remote directory depends on the client.
        /// </summary>
        public override bool DirectoryExists(string directory)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 51,
                        Details = "Not connected."
                    };
                }

                return sftp.DirectoryExists(directory);
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        /// <summary>
        /// Same listing and mask rules as ListFiles, but keeps directory entries instead of files.
        /// </summary>
        public override System.Collections.Generic.List<string> ListDirectories(string mask = "")
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 52,
                        Details = "Not connected."
                    };
                }

                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

                using (System.Collections.Generic.IEnumerator<Rebex.Net.SftpItem> enumerator = sftp.GetList().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Rebex.Net.SftpItem current = enumerator.Current;
                        // Entries such as "." or "..", if the server lists them, pass this filter
                        // whenever they match the mask.
                        if (current.IsDirectory && (mask == null || mask.Length <= 0 || MatchesMask(current.Name, mask)))
                        {
                            list.Add(current.Name);
                        }
                    }
                }

                return list;
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        /// <summary>
        /// Always fails with code 53 after passing through TranslateException.
        /// </summary>
        public void SetAttributes(string attributes)
        {
            try
            {
                throw new ArchiveException()
                {
                    ErrorCode = 53,
                    Details = "Not supported in this protocol."
                };
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        public void SetFileLength(long length, string path)
        {
            try
            {
                if (!sftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 54,
                        Details = "Not connected."
                    };
                }
            }
            catch (System.Exception ex)
            {
                throw TranslateException(ex);
            }
        }

        /// <summary>
        /// Always throws code 55 directly, without TranslateException.
        /// </summary>
        public void SetBinaryMode(bool enabled)
        {
            throw new ArchiveException()
            {
                ErrorCode = 55,
                Details = "Not used."
            };
        }

        /// <summary>
        /// Returns the native error code of a Win32Exception found in the exception itself or one
        /// level down in its InnerException, and 0 when neither is one; deeper nesting is not
        /// searched.
        /// </summary>
        private int GetWin32ErrorCode(System.Exception exception)
        {
            int result = 0;
            System.ComponentModel.Win32Exception ex = exception as System.ComponentModel.Win32Exception;
            if (ex == null)
            {
                ex = (exception.InnerException as System.ComponentModel.Win32Exception);
            }
            if (ex != null)
            {
                result = ex.NativeErrorCode;
            }
            return result;
        }

        /// <summary>
        /// Handles progress indication raised by the component.
        /// </summary>
        private void OnTransferProgressChanged(object sender, Rebex.Net.SftpTransferProgressChangedEventArgs e)
        {
            // Skips events reporting a finished transfer at zero speed, so those events neither
            // update the timestamp nor raise Progress.
            if (e.BytesTransferred == e.BytesTotal && e.BytesPerSecond == 0L)
            {
                return;
            }

            // An event passes if more than 500 ms have passed since the last report, or if it
            // marks the start or end of a transfer, so the first and last positions are reported
            // regardless of timing.
            if (System.DateTime.Now - lastProgressReport > progressReportInterval || e.BytesTransferred == 0L || e.BytesTransferred == e.BytesTotal)
            {
                // The timestamp is updated even when no Progress handler is attached, so attaching
                // one mid-transfer keeps the same 500 ms spacing.
                lastProgressReport = System.DateTime.Now;
                if (Progress != null)
                {
                    Progress(e.BytesTransferred, e.BytesTotal, e.BytesPerSecond);
                }
            }
        }

        private void OnTraversing(object sender, Rebex.Net.SftpTraversingEventArgs e)
        {
        }

        private void OnProblemDetected(object sender, Rebex.Net.SftpProblemDetectedEventArgs e)
        {
        }

        /// <summary>
        /// Always throws code 59 directly, without TranslateException.
        /// </summary>
        public void SetCompression(bool enabled)
        {
            throw new ArchiveException()
            {
                ErrorCode = 59,
                Details = "Not used."
            };
        }

        /// <summary>
        /// Always throws code 60 directly; the state argument is not read.
        /// </summary>
        public void SetTransferMode(SwitchState state)
        {
            throw new ArchiveException()
            {
                ErrorCode = 60,
                Details = "Not used."
            };
        }

        /// <summary>
        /// The two-value switch accepted by SetTransferMode.
        /// </summary>
        public enum SwitchState
        {
            Off,
            On
        }
    }
}
