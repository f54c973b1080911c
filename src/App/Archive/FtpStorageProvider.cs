/*
 * Wraps one Rebex FTP client behind the archive storage backend interface. A caller first calls
 * Authenticate, which drops any old session, connects using the security mode in Mode and logs in.
 * The file and directory operations then act on the server's current directory. Most server
 * operations first check for a live connection and route every failure through ToArchiveException,
 * so callers see only ArchiveException with a numeric ErrorCode. Client events feed back into the
 * base class: sent commands and server replies go to LogMessage with passwords masked, and
 * transfer progress goes to Progress at a throttled rate.
 */
namespace App.Archive
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    /// <summary>
    /// Every member acts on the single client held in ftp, so the connection, the remote working
    /// directory and the transfer settings are shared by all calls on an instance.
    /// </summary>
    class FtpStorageProvider : StorageBackend
    {
        /// <summary>
        /// The upper-case and lower-case names are aliases that share the numeric values of
        /// Implicit and Explicit, so a switch over the three base members covers every named value.
        /// </summary>
        public enum ConnectionMode
        {
            Plain,
            Implicit,
            Explicit,
            ENCRYPTED_EXPLICIT = Explicit,
            ENCRYPTED_IMPLICIT = Implicit,
            sslImplicit = Implicit
        }
        /// <summary>
        /// Read only when Authenticate connects, so a change takes effect on the next Authenticate,
        /// not on the open session.
        /// </summary>
        public ConnectionMode Mode;
        /// <summary>
        /// Alias of Mode; getting or setting it reads or writes the same field.
        /// </summary>
        public ConnectionMode SECURITY { get { return this.Mode; } set { this.Mode = value; } }
        protected string RemoteRoot;
        private string host;
        private string userName;
        private string password;
        /// <summary>
        /// Cached remote working directory, refreshed by GetCurrentDirectory and ChangeDirectory.
        /// </summary>
        private string currentDirectory;
        /// <summary>
        /// Records the value last passed to SetPassiveMode alongside the client's own setting.
        /// </summary>
        private bool passive;
        /// <summary>
        /// Created once in the constructor and reused across Disconnect and Authenticate, so the
        /// event handlers attached there stay attached for the life of the instance.
        /// </summary>
        private Rebex.Net.Ftp ftp;
        /// <summary>
        /// Throttle state for OnTransferProgressChanged: a routine report is sent only when more
        /// than progressInterval, three seconds, has passed since this time.
        /// </summary>
        private DateTime lastProgressTime;
        private TimeSpan progressInterval;
        /// <summary>
        /// Sets defaults (Implicit mode, empty names, passive flag true), builds the client and
        /// wires its events before any connection exists.
        /// </summary>
        public FtpStorageProvider()
        {
            this.Mode = ConnectionMode.Implicit;
            this.RemoteRoot = "";
            this.host = "";
            this.userName = "";
            this.password = "";
            this.currentDirectory = "";
            this.passive = true;
            this.lastProgressTime = DateTime.Now;
            this.progressInterval = new TimeSpan(0, 0, 3);
            this.ftp = new Rebex.Net.Ftp();
            this.ftp.Settings.UseLargeBuffers = true;
            // TimeSpan.Zero converts to 0 milliseconds, so the client starts with a timeout of 0
            // until SetTimeout is called.
            this.ftp.Timeout = Convert.ToInt32(TimeSpan.Zero.TotalMilliseconds);
            this.ftp.Passive = false;
            // The handlers below carry logging and progress out of the client; they are attached
            // once here and never detached.
            this.ftp.ProblemDetected += OnProblemDetected;
            this.ftp.Traversing += OnTraversing;
            this.ftp.TransferProgressChanged += OnTransferProgressChanged;
            this.ftp.ResponseRead += OnResponseRead;
            this.ftp.CommandSent += OnCommandSent;
        }
        /// <summary>
        /// Logs each outgoing command with a string-table prefix, and only when a LogMessage
        /// handler is attached.
        /// </summary>
        private void OnCommandSent(object sender, Rebex.Net.FtpCommandSentEventArgs e)
        {
            if (this.LogMessage != null)
            {
                string command = e.Command;
                // Any command that begins with PASS and a space, in any letter case, is replaced
                // before logging, so the login password never reaches the log; for example "pass
                // secret" is logged as "PASS ********".
                if (command != null && command.StartsWith("PASS ", StringComparison.OrdinalIgnoreCase))
                {
                    command = "PASS ********";
                }
                this.LogMessage(StringTable.Get(35659) + command);
            }
        }
        /// <summary>
        /// Logs each server reply with a string-table prefix, and only when a LogMessage handler is
        /// attached.
        /// </summary>
        private void OnResponseRead(object sender, Rebex.Net.FtpResponseReadEventArgs e)
        {
            if (this.LogMessage != null)
            {
                this.LogMessage(StringTable.Get(35684) + e.Response);
            }
        }
        /// <summary>
        /// Either returns true or throws ArchiveException. The connect step always runs before the
        /// credential check, so a bad credential combination still leaves a connection open.
        /// </summary>
        public override bool Authenticate(string host, string user, string password, string account = null)
        {
            try
            {
                this.host = host;
                // Drops any existing session first, so calling Authenticate again reconnects with
                // the current Mode and credentials instead of reusing the old session.
                if (this.ftp.IsConnected)
                {
                    this.ftp.Disconnect();
                }
                // Clears the accept-all-certificates setting before every connect, so a
                // certificate the library rejects makes the connect fail.
                this.ftp.Settings.SslAcceptAllCertificates = false;
                // An aliased name lands on the Implicit or Explicit case. A numeric value cast
                // into the enum that matches no case skips the connect call, and the login that
                // follows then fails through the catch.
                switch (this.Mode)
                {
                    case ConnectionMode.Implicit:
                        string s = this.ftp.Connect(host, Convert.ToInt32(this.DefaultTimeout), Rebex.Net.SslMode.Implicit);
                        break;
                    case ConnectionMode.Explicit:
                        string z = this.ftp.Connect(host, Convert.ToInt32(this.DefaultTimeout), Rebex.Net.SslMode.Explicit);
                        break;
                    case ConnectionMode.Plain:
                        this.ftp.Connect(host, Convert.ToInt32(this.DefaultTimeout), Rebex.Net.SslMode.None);
                        break;
                }
                // Both given means a normal login with them. Those values are not stored in the
                // userName and password fields.
                if (user != null && password != null)
                {
                    this.ftp.Login(user, password);
                }
                else if (user == null && password == null)
                {
                    // Both null selects default credentials from the string table, and only this
                    // path writes the userName and password fields.
                    this.userName = StringTable.Get(35709);
                    this.password = StringTable.Get(35728);
                    string aa = this.ftp.Login(this.userName, this.password);
                }
                else
                {
                    // Exactly one of user or password null is rejected with code 998; the catch
                    // below passes this ArchiveException through unchanged.
                    throw new ArchiveException()
                    {
                        ErrorCode = 998,
                        Details = StringTable.Get(35773)
                    };
                }
            }
            catch (Exception b)
            {
                // Every failure, including library errors, is converted to ArchiveException before
                // it leaves the method.
                throw this.ToArchiveException(b);
            }
            return true;
        }
        /// <summary>
        /// Disconnecting a client that is not connected is reported as error 2003 rather than
        /// ignored.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2003,
                        Details = StringTable.Get(35909)
                    };
                }
                else
                {
                    this.ftp.Disconnect();
                }
            }
            catch (Exception a)
            {
                throw this.ToArchiveException(a);
            }
        }
        /// <summary>
        /// Checks more than the client's flag: it sends a command taken from the string table and
        /// reads the reply, so a dropped control connection shows up as false. Any exception during
        /// the probe also yields false instead of being thrown.
        /// </summary>
        public override bool IsConnected()
        {
            try
            {
                if (this.ftp.IsConnected)
                {
                    this.ftp.SendCommand(StringTable.Get(36032));
                    Rebex.Net.FtpResponse z = this.ftp.ReadResponse();
                    return this.ftp.IsConnected;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Converts seconds to milliseconds with a floor of 8 seconds: 5 gives 8000 ms and 30 gives
        /// 30000 ms.
        /// </summary>
        public override void SetTimeout(int seconds)
        {
            if (seconds < 8)
            {
                this.ftp.Timeout = 8 * 1000;
                return;
            }
            this.ftp.Timeout = seconds * 1000;
        }
        /// <summary>
        /// Fetches a remote file into a local path and can stamp the local copy with a given time.
        /// Progress is reset to zeros when the call ends.
        /// </summary>
        public override void Download(string remoteFile, string localFile = null, DateTime? modifiedTime = null)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2005,
                        Details = StringTable.Get(36041)
                    };
                }
                // Checks run in order: not connected (2005), empty name (1002), backslash (1003).
                // Forward slashes are allowed, so a path below the current remote directory can be
                // fetched.
                if (remoteFile.Length == 0)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1002,
                        Details = StringTable.Get(36098)
                    };
                }
                if (remoteFile.IndexOf('\\') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1003,
                        Details = StringTable.Get(36098)
                    };
                }
                // Without localFile the remote name is reused as the local path, resolved against
                // the process working directory.
                if (localFile == null)
                {
                    long ag = this.ftp.GetFile(remoteFile, remoteFile);
                }
                else
                {
                    long ah = this.ftp.GetFile(remoteFile, localFile);
                }
                // The time is applied to the local copy after the transfer as both last-write and
                // creation time. Failures here are swallowed, so a completed download is not
                // reported as failed.
                try
                {
                    if (modifiedTime.HasValue)
                    {
                        if (modifiedTime.HasValue)
                        {
                            File.SetLastWriteTime(localFile ?? remoteFile, modifiedTime.Value);
                            File.SetCreationTime(localFile ?? remoteFile, modifiedTime.Value);
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception a)
            {
                // On failure the progress display is reset to zeros before the error is rethrown,
                // and the finally block resets it again on every exit, including success.
                if (this.Progress != null)
                {
                    this.Progress(0, 0, 0);
                }
                throw this.ToArchiveException(a);
            }
            finally
            {
                if (this.Progress != null)
                {
                    this.Progress(0, 0, 0);
                }
            }
        }
        /// <summary>
        /// Uploads a local file into the current remote directory and can then set its remote time.
        /// Progress is reset to zeros when the call ends.
        /// </summary>
        public override void Upload(string localFile, string remoteFile = null, DateTime? modifiedTime = null)
        {
            try
            {
                string a;
                // A null or blank remoteFile means the upload keeps the local file's own name.
                if (remoteFile == null || remoteFile.Trim().Length == 0)
                {
                    a = localFile;
                }
                else
                {
                    a = remoteFile;
                }
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2011,
                        Details = StringTable.Get(36041)
                    };
                }
                // Both names must be non-blank bare names with no backslash (1009) and no slash
                // (1008). The upload therefore reads from the local working directory and writes
                // into the current remote directory. For example "data.zip" passes, while
                // "out/data.zip" fails with 1008.
                if (a.Trim().Length == 0 || localFile.Trim().Length == 0)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1020,
                        Details = StringTable.Get(36173)
                    };
                }
                if (a.IndexOf('\\') != -1 || localFile.IndexOf('\\') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1009,
                        Details = StringTable.Get(36244)
                    };
                }
                if (a.IndexOf('/') != -1 || localFile.IndexOf('/') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1008,
                        Details = StringTable.Get(36378)
                    };
                }
                // The local file must exist, otherwise error 1034 is raised with the file name
                // placed between two string-table fragments.
                if (!File.Exists(localFile))
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1034,
                        Details = StringTable.Get(16420) + localFile + StringTable.Get(36512)
                    };
                }
                long ax = this.ftp.PutFile(localFile, a);
                // The remote time is set on the server after the upload. Any failure is ignored
                // and leaves the server's own time on the file.
                try
                {
                    if (modifiedTime.HasValue)
                    {
                        if (modifiedTime.HasValue)
                        {
                            this.ftp.SetFileDateTime(a, modifiedTime.Value);
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception b)
            {
                if (this.Progress != null)
                {
                    this.Progress(0, 0, 0);
                }
                throw this.ToArchiveException(b);
            }
            finally
            {
                if (this.Progress != null)
                {
                    this.Progress(0, 0, 0);
                }
            }
        }
        /// <summary>
        /// Builds a case-insensitive regex from pattern. The pattern is regex-escaped, two escaped
        /// sequences are swapped for string-table substitutes, and the result is wrapped in a
        /// string-table prefix and suffix. A new Regex is built on each call, so a listing builds
        /// one per item checked.
        /// </summary>
        private bool MatchesPattern(string name, string pattern)
        {
            Regex ad = new Regex(StringTable.Get(1767) + Regex.Escape(pattern).Replace(StringTable.Get(1770), StringTable.Get(1775)).Replace(StringTable.Get(1780), StringTable.Get(1)) + StringTable.Get(1785), RegexOptions.IgnoreCase);
            return ad.IsMatch(name);
        }
        public override void SetRetryCount(int value)
        {
            try
            {
                this.ftp.MaxUploadSpeed = value;
                this.ftp.MaxDownloadSpeed = value;
            }
            catch (Exception a)
            {
                throw this.ToArchiveException(a);
            }
        }
        /// <summary>
        /// Scans a listing of the current remote directory for a file whose name equals remoteFile
        /// exactly, with a case-sensitive ordinal comparison. A directory with that name gives
        /// false.
        /// </summary>
        public override bool Exists(string remoteFile)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2009,
                        Details = StringTable.Get(36041)
                    };
                }
                // Empty names (1063), backslashes (1064) and slashes (1065) are rejected, so only
                // names in the current directory can be tested.
                if (remoteFile.Length == 0)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1063,
                        Details = StringTable.Get(36545)
                    };
                }
                if (remoteFile.IndexOf('\\') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1064,
                        Details = StringTable.Get(36545)
                    };
                }
                if (remoteFile.IndexOf('/') != -1)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 1065,
                        Details = StringTable.Get(36173)
                    };
                }
                using (IEnumerator<Rebex.Net.FtpItem> a = this.ftp.GetList().GetEnumerator()) while (a.MoveNext())
                    {
                        Rebex.Net.FtpItem b = a.Current;
                        if (b.IsFile)
                        {
                            if (b.Name.Equals(remoteFile))
                            {
                                return true;
                            }
                        }
                    }
                return false;
            }
            catch (Exception s)
            {
                // As in Download, progress is reset before rethrowing and again in finally.
                if (this.Progress != null)
                {
                    this.Progress(0, 0, 0);
                }
                throw this.ToArchiveException(s);
            }
            finally
            {
                if (this.Progress != null)
                {
                    this.Progress(0, 0, 0);
                }
            }
        }
        /// <summary>
        /// Passes path straight to the server with no name checks, unlike Upload and Exists.
        /// </summary>
        public override void Delete(string path)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2019,
                        Details = StringTable.Get(36041)
                    };
                }
                this.ftp.DeleteFile(path);
            }
            catch (Exception a)
            {
                throw this.ToArchiveException(a);
            }
        }
        /// <summary>
        /// a starts at -1, but every failure throws, so any returned value comes from the server's
        /// length reply.
        /// </summary>
        public override long GetSize(string path)
        {
            long a = -1;
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2026,
                        Details = StringTable.Get(36041)
                    };
                }
                a = this.ftp.GetFileLength(path);
            }
            catch (Exception b)
            {
                throw this.ToArchiveException(b);
            }
            return a;
        }
        /// <summary>
        /// Both names go to the server unchecked; not-connected is error 2010.
        /// </summary>
        public override void Rename(string oldName, string newName)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2010,
                        Details = StringTable.Get(36041)
                    };
                }
                this.ftp.Rename(oldName, newName);
            }
            catch (Exception a)
            {
                throw this.ToArchiveException(a);
            }
        }
        /// <summary>
        /// Returns the server's file time for path; not-connected is error 2031, the same code
        /// ListFiles uses.
        /// </summary>
        public override DateTime GetModifiedTime(string path)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2031,
                        Details = StringTable.Get(36041)
                    };
                }
                else
                {
                    return this.ftp.GetFileDateTime(path);
                }
            }
            catch (Exception b)
            {
                throw this.ToArchiveException(b);
            }
        }
        /// <summary>
        /// Uses error code 2019 for not-connected, the same code as Delete.
        /// </summary>
        public override void SetModifiedTime(string path, DateTime time)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2019,
                        Details = StringTable.Get(36041)
                    };
                }
                this.ftp.SetFileDateTime(path, time);
            }
            catch (Exception a)
            {
                throw this.ToArchiveException(a);
            }
        }
        /// <summary>
        /// Lists only file entries of the current remote directory. A null or empty pattern returns
        /// every file name; otherwise each name must pass MatchesPattern.
        /// </summary>
        public override List<string> ListFiles(string pattern = "")
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2031,
                        Details = StringTable.Get(36041)
                    };
                }
                List<string> a = new List<string>();
                using (IEnumerator<Rebex.Net.FtpItem> b = this.ftp.GetList().GetEnumerator()) while (b.MoveNext())
                    {
                        Rebex.Net.FtpItem e = b.Current;
                        if (e.IsFile)
                        {
                            if (pattern != null)
                            {
                                if (pattern.Length > 0 && !MatchesPattern(e.Name, pattern))
                                {
                                    continue;
                                }
                            }
                            a.Add(e.Name);
                        }
                    }
                return a;
            }
            catch (Exception z)
            {
                throw this.ToArchiveException(z);
            }
        }
        /// <summary>
        /// Asks the server for its working directory, makes sure it ends with a separator and
        /// caches it.
        /// </summary>
        public override string GetCurrentDirectory()
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2038,
                        Details = StringTable.Get(36041)
                    };
                }
                string a = this.ftp.GetCurrentDirectory();
                // 47 is the character code of '/'. When the server's path does not end with it, a
                // string-table suffix is appended before caching. An empty reply makes Last throw,
                // which surfaces as ArchiveException.
                if (a.Last<char>() != 47)
                {
                    a += StringTable.Get(2875);
                }
                this.currentDirectory = a;
                return a;
            }
            catch (Exception e)
            {
                throw this.ToArchiveException(e);
            }
        }
        public override void ChangeDirectory(string path)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2040,
                        Details = StringTable.Get(36041)
                    };
                }
                this.ftp.ChangeDirectory(path);
                // Caches the directory as the server reports it after the change, without the
                // trailing-slash step that GetCurrentDirectory applies.
                this.currentDirectory = this.ftp.GetCurrentDirectory();
            }
            catch (Exception a)
            {
                throw this.ToArchiveException(a);
            }
        }
        public override void CreateDirectory(string path)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2050,
                        Details = StringTable.Get(36041)
                    };
                }
                // The server's reply to the create command is discarded; a refusal arrives as an
                // exception and is converted below.
                string aa = this.ftp.CreateDirectory(path);
            }
            catch (Exception a)
            {
                throw this.ToArchiveException(a);
            }
        }
        public override void RemoveDirectory(string path)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2051,
                        Details = StringTable.Get(36041)
                    };
                }
                // Removal is left to the server's rules, and a refusal surfaces as a converted
                // exception.
                this.ftp.RemoveDirectory(path);
            }
            catch (Exception a)
            {
                throw this.ToArchiveException(a);
            }
        }
        public override bool DirectoryExists(string path)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2059,
                        Details = StringTable.Get(36041)
                    };
                }
                // The existence test is delegated to the client, and errors during it are thrown
                // rather than read as false.
                return this.ftp.DirectoryExists(path);
            }
            catch (Exception b)
            {
                throw this.ToArchiveException(b);
            }
        }
        /// <summary>
        /// Uses the same filtering as ListFiles but keeps directory entries; a null or empty
        /// pattern keeps all of them.
        /// </summary>
        public override List<string> ListDirectories(string pattern = "")
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2062,
                        Details = StringTable.Get(36041)
                    };
                }
                List<string> a = new List<string>();
                using (IEnumerator<Rebex.Net.FtpItem> b = this.ftp.GetList().GetEnumerator()) while (b.MoveNext())
                    {
                        Rebex.Net.FtpItem e = b.Current;
                        if (e.IsDirectory)
                        {
                            if (pattern == null || pattern.Length <= 0 || MatchesPattern(e.Name, pattern))
                            {
                                a.Add(e.Name);
                            }
                        }
                    }
                return a;
            }
            catch (Exception z)
            {
                throw this.ToArchiveException(z);
            }
        }
        /// <summary>
        /// Sends command verbatim and returns only the reply's numeric code as text, so a reply
        /// code of 250 returns "250" and the reply message is dropped.
        /// </summary>
        public string SendRawCommand(string command)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2064,
                        Details = StringTable.Get(36041)
                    };
                }
                this.ftp.SendCommand(command);
                int a = this.ftp.ReadResponse().Code;
                return a.ToString();
            }
            catch (Exception e)
            {
                throw this.ToArchiveException(e);
            }
        }
        public void ResumeTransfer(long offset, string path)
        {
            try
            {
                if (!this.ftp.IsConnected)
                {
                    throw new ArchiveException()
                    {
                        ErrorCode = 2070,
                        Details = StringTable.Get(36041)
                    };
                }
            }
            catch (Exception a)
            {
                throw this.ToArchiveException(a);
            }
        }
        /// <summary>
        /// Sets the mode on the shared client at once, so it applies to the next data transfer or
        /// listing.
        /// </summary>
        public void SetPassiveMode(bool value)
        {
            this.ftp.Passive = value;
            this.passive = value;
        }
        /// <summary>
        /// Maps any exception to an ArchiveException. Branches are tried in order and the first
        /// match wins; anything unmatched falls to the generic case at the end.
        /// </summary>
        private ArchiveException ToArchiveException(Exception exception)
        {
            // The exact-type comparison lets an ArchiveException pass through unchanged, which
            // keeps the codes thrown inside the try blocks. A subclass of it would fall to the
            // generic case instead.
            if (exception.GetType() == typeof(ArchiveException))
            {
                return exception as ArchiveException;
            }
            // An FtpException that carries a server protocol code has that code parsed and offset
            // by 300, so "550" gives 850. If parsing fails, TryParse leaves 0 and the result is
            // 300. Details hold the server's protocol message.
            if (exception.GetType() == typeof(Rebex.Net.FtpException) && ((exception as Rebex.Net.FtpException) as Rebex.Net.NetworkSessionException).ProtocolCode != null)
            {
                Rebex.Net.FtpException a = (Rebex.Net.FtpException)exception;
                ArchiveException b = new ArchiveException();
                if (((Rebex.Net.NetworkSessionException)a).ProtocolCode == null)
                {
                    b.ErrorCode = GetWin32ErrorCode(a);
                }
                else
                {
                    bool ah = Int32.TryParse(((Rebex.Net.NetworkSessionException)a).ProtocolCode, out b.ErrorCode);
                    b.ErrorCode = b.ErrorCode + 300;
                }
                b.Details = ((Rebex.Net.NetworkSessionException)a).ProtocolMessage;
                return b;
            }
            // An FtpException without a protocol code and with a nonzero Status maps to 3000 plus
            // the status value; a status of 7 gives 3007.
            if (exception.GetType() == typeof(Rebex.Net.FtpException))
            {
                if (((exception as Rebex.Net.FtpException) as Rebex.Net.NetworkSessionException).ProtocolCode == null)
                {
                    if ((exception as Rebex.Net.NetworkSessionException).Status != 0)
                    {
                        Rebex.Net.NetworkSessionException e = exception as Rebex.Net.NetworkSessionException;
                        return new ArchiveException()
                        {
                            ErrorCode = 3000 + (int)e.Status,
                            Details = e.Message
                        };
                    }
                }
            }
            // The same exception with Status zero takes the native Win32 error code instead, or -1
            // when none is found.
            if (exception.GetType() == typeof(Rebex.Net.FtpException))
            {
                if (((exception as Rebex.Net.FtpException) as Rebex.Net.NetworkSessionException).ProtocolCode == null)
                {
                    if ((exception as Rebex.Net.NetworkSessionException).Status == 0)
                    {
                        Rebex.Net.NetworkSessionException s = exception as Rebex.Net.NetworkSessionException;
                        return new ArchiveException()
                        {
                            ErrorCode = GetWin32ErrorCode(exception),
                            Details = s.Message
                        };
                    }
                }
            }
            // Only the exact NetworkSessionException type with Status zero is handled here. Any
            // other status falls through to the generic case.
            if (exception.GetType() == typeof(Rebex.Net.NetworkSessionException))
            {
                if ((exception as Rebex.Net.NetworkSessionException).Status == 0)
                {
                    Rebex.Net.NetworkSessionException z = exception as Rebex.Net.NetworkSessionException;
                    return new ArchiveException()
                    {
                        ErrorCode = GetWin32ErrorCode(exception),
                        Details = z.Message
                    };
                }
            }
            // Any other exception keeps its message and gets a Win32 code, or -1.
            return new ArchiveException()
            {
                Details = exception.Message,
                ErrorCode = GetWin32ErrorCode(exception)
            };
        }
        /// <summary>
        /// Checks the exception itself and then only its direct InnerException, without searching
        /// deeper nesting. A result of -1 means no Win32Exception was found.
        /// </summary>
        private int GetWin32ErrorCode(Exception e)
        {
            int a = -1;
            System.ComponentModel.Win32Exception b = e as System.ComponentModel.Win32Exception;
            if (b == null)
            {
                b = (e.InnerException as System.ComponentModel.Win32Exception);
            }
            if (b != null)
            {
                a = b.NativeErrorCode;
            }
            return a;
        }
        /// <summary>
        /// Forwards transfer progress to Progress, spaced out in time so the display is not
        /// flooded.
        /// </summary>
        private void OnTransferProgressChanged(object sender, Rebex.Net.FtpTransferProgressChangedEventArgs e)
        {
            // A completion event reporting zero bytes per second is dropped.
            if (e.BytesTransferred == e.BytesTotal)
            {
                if (e.BytesPerSecond == 0)
                {
                    return;
                }
            }
            // Reports when more than progressInterval has passed since the last report, and also
            // for the first event (0 bytes) and the final one (all bytes). With the three-second
            // interval, events at 1 s, 2 s and 4 s after the last report give one report, at 4 s.
            if (DateTime.Now - this.lastProgressTime > this.progressInterval || (e.BytesTransferred == 0L || e.BytesTransferred == e.BytesTotal))
            {
                this.lastProgressTime = DateTime.Now;
                if (this.Progress != null)
                {
                    this.Progress(e.BytesTransferred, e.BytesTotal, e.BytesPerSecond);
                }
            }
        }
        private void OnTraversing(object sender, Rebex.Net.FtpTraversingEventArgs e)
        {
        }
        private void OnProblemDetected(object sender, Rebex.Net.FtpProblemDetectedEventArgs e)
        {
        }
        /// <summary>
        /// true selects the client's Zlib compressed transfer mode and false the plain Stream mode;
        /// the choice applies to later transfers.
        /// </summary>
        public void SetTransferMode(bool value)
        {
            if (value)
            {
                this.ftp.TransferMode = Rebex.Net.FtpTransferMode.Zlib;
                return;
            }
            this.ftp.TransferMode = Rebex.Net.FtpTransferMode.Stream;
        }
        /// <summary>
        /// Selects how file data is carried: byte for byte (Binary) or as text (Ascii), applied by
        /// SetTransferType.
        /// </summary>
        public enum TransferFormat
        {
            Binary,
            Ascii
        }
        /// <summary>
        /// Binary and Ascii map to the matching client types. Any other value cast into the enum
        /// leaves the current type unchanged.
        /// </summary>
        public void SetTransferType(FtpStorageProvider.TransferFormat format)
        {
            if (format != TransferFormat.Binary)
            {
                if (format != TransferFormat.Ascii)
                {
                    return;
                }
            }
            else
            {
                this.ftp.TransferType = Rebex.Net.FtpTransferType.Binary;
                return;
            }
            this.ftp.TransferType = Rebex.Net.FtpTransferType.Ascii;
        }
    }
}
