/*
 * Wraps one Rebex Ftp session behind the StorageBackend interface, giving connect and login, file
 * transfer, listing, rename, delete and directory operations against a remote server. The
 * constructor creates and configures the single Ftp instance and attaches its event handlers, and
 * every other method works on that shared session. Authenticate has to open it first, because
 * nearly every operation checks ftp.IsConnected and throws an ArchiveException when no connection
 * is open. Library errors are passed through ConvertException, so callers receive ArchiveException
 * with a numeric code and text. Command and reply traffic goes to LogMessage, and throttled
 * transfer progress goes to Progress.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace App.Archive
{
    /// <summary>
    /// Derives from StorageBackend, which supplies the LogMessage and Progress delegates and
    /// DefaultTimeout used here, none of which are declared in this class.
    /// </summary>
    class FtpTransferClient : StorageBackend
    {

        /// <summary>
        /// The single library session shared by all methods; it is created once in the constructor
        /// and reused by Authenticate for every reconnect.
        /// </summary>
        private Rebex.Net.Ftp ftp = null;
        /// <summary>
        /// Time of the last progress report forwarded to Progress; OnTransferProgressChanged
        /// compares it with progressInterval to throttle reports.
        /// </summary>
        private DateTime lastProgressTime;
        /// <summary>
        /// Minimum gap between forwarded progress reports, except for the first and last events of
        /// a transfer.
        /// </summary>
        private TimeSpan progressInterval;

        protected string currentPath = "";
        /// <summary>
        /// Credentials stored by Authenticate; when both are passed as null they are replaced by
        /// the anonymous login values from StringTable.
        /// </summary>
        private string host = "", user = "", password = "";
        /// <summary>
        /// Cached remote working directory, refreshed by GetCurrentDirectory and ChangeDirectory.
        /// </summary>
        private string workingDirectory = "";
        /// <summary>
        /// Set from Constants in the constructor, and afterwards changed only by SetPassiveMode,
        /// together with ftp.Passive.
        /// </summary>
        private bool passiveMode;

        /// <summary>
        /// Only reads settings and prepares the session object; no connection is opened until
        /// Authenticate is called.
        /// </summary>
        public FtpTransferClient()
        {
            currentPath = "";
            host = user = password = "";
            workingDirectory = "";

            passiveMode = Constants.Get(18279) != 0;
            lastProgressTime = DateTime.Now;
            // The five-argument TimeSpan constructor takes days, hours, minutes, seconds and
            // milliseconds, in that order.
            TimeSpan components = new TimeSpan(Constants.Get(18283), Constants.Get(18287), Constants.Get(18291), Constants.Get(18295), Constants.Get(18299));
            progressInterval = components;


            // Buffer, timeout and passive settings are applied here, before any Connect call in
            // Authenticate.
            ftp = new Rebex.Net.Ftp();
            ftp.Settings.UseLargeBuffers = Constants.Get(18303) != 0;
            // This initial timeout stays in force until SetTimeout replaces it.
            ftp.Timeout = Constants.Get(18307);
            ftp.Passive = Constants.Get(18311) != 0;

            // Handlers are attached once for the object's lifetime: progress events feed Progress,
            // and sent commands and read replies feed LogMessage.
            ftp.ProblemDetected += new EventHandler<Rebex.Net.FtpProblemDetectedEventArgs>(OnProblemDetected);
            ftp.Traversing += new EventHandler<Rebex.Net.FtpTraversingEventArgs>(OnTraversing);
            ftp.TransferProgressChanged += new EventHandler<Rebex.Net.FtpTransferProgressChangedEventArgs>(OnTransferProgressChanged);
            ftp.ResponseRead += new Rebex.Net.FtpResponseReadEventHandler(OnResponseRead);
            ftp.CommandSent += new Rebex.Net.FtpCommandSentEventHandler(OnCommandSent);
        }

        /// <summary>
        /// Copies LogMessage into a local before testing it, so the delegate that is invoked is the
        /// same one that was checked for null.
        /// </summary>
        private void OnCommandSent(object sender, Rebex.Net.FtpCommandSentEventArgs e)
        {
            StorageBackend.LogHandler handler = LogMessage;
            if (handler == null)
            {
                return;
            }
            handler(StringTable.Get(35659) + e.Command);
        }

        /// <summary>
        /// Prefixes each server reply with a fixed label from StringTable and passes it to
        /// LogMessage; nothing is logged when no handler is attached.
        /// </summary>
        private void OnResponseRead(object sender, Rebex.Net.FtpResponseReadEventArgs e)
        {
            if (LogMessage != null)
                LogMessage(StringTable.Get(35684) + e.Response);
        }

        /// <summary>
        /// Stores the credentials, drops any open connection, reconnects to hostName and logs in.
        /// Non-null userName and userPassword log in directly. Both null log in with the anonymous
        /// credentials from StringTable, which also overwrite user and password. Exactly one null
        /// throws before any login is tried. The method parameter is not read. Every failure,
        /// including connect errors, leaves through ConvertException.
        /// </summary>
        public override bool Authenticate(string hostName, string userName, string userPassword, string method = null)
        {
            try
            {
                host = hostName;
                user = userName;
                password = userPassword;

                // Disconnecting first lets the same Ftp instance be reused for a new host; the
                // reply text returned by Disconnect is discarded.
                if (ftp.IsConnected)
                {
                    String disconnectResult = ftp.Disconnect();
                }

                String connectResult = ftp.Connect(hostName,DefaultTimeout,(Rebex.Net.SslMode)Constants.Get(17947));

                if ((userName != null) && (userPassword != null))
                {
                    String loginResult = ftp.Login(userName,userPassword);
                }
                else if ((userName == null) && (userPassword == null))
                {
                    user = StringTable.Get(35709);
                    password = StringTable.Get(35728);
                    String anonymousLoginResult = ftp.Login(user,password);
                }
                else
                {
                    // Raised inside the try, so it passes through ConvertException, which returns
                    // ArchiveException instances unchanged and keeps this code.
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(17951);
                    exc.Details = StringTable.Get(35773);
                    throw exc;
                }
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }

            return Constants.Get(17955) != 0;
        }

        /// <summary>
        /// Throws when no connection is open, so a second Disconnect in a row fails instead of
        /// doing nothing.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(17959);
                    exc.Details = StringTable.Get(35909);
                    throw exc;
                }
                String disconnectResult = ftp.Disconnect();
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        /// <summary>
        /// The library's IsConnected flag can stay true after the link has dropped, so a command is
        /// sent and its reply read to probe the session. If either step throws, the catch returns a
        /// fallback from Constants instead of propagating the error.
        /// </summary>
        public override bool IsConnected()
        {
            try
            {
                if (ftp.IsConnected)
                {
                    ftp.SendCommand(StringTable.Get(36032));
                    Rebex.Net.FtpResponse dummy = ftp.ReadResponse();
                    return ftp.IsConnected;
                }
                else return Constants.Get(17963) != 0;
            }
            catch
            {
                return Constants.Get(17967) != 0;
            }
        }

        /// <summary>
        /// Values below a threshold from Constants get a fixed timeout. Larger values are
        /// multiplied by a factor from Constants before they are assigned to ftp.Timeout.
        /// </summary>
        public override void SetTimeout(int seconds)
        {
            if (seconds < Constants.Get(17971))
            {
                ftp.Timeout = Constants.Get(17975);
                return;
            }
            ftp.Timeout = seconds * Constants.Get(17979);
        }

        private bool GetDefaultFlag()
        {
            return Constants.Get(17983) != 0;
        }

        /// <summary>
        /// Checks the connection and remotePath, then copies the remote file to localPath. When
        /// localPath is null, it copies to a local file named like remotePath. The local timestamps
        /// are then set as best effort. Progress always gets a final report in finally, and a
        /// failed download also sends one extra report from the catch before the converted
        /// exception is thrown.
        /// </summary>
        public override void Download(string remotePath, string localPath = null, DateTime? modifiedTime = null)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(17987);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }

                // A null remotePath throws NullReferenceException here, which ConvertException
                // turns into an ArchiveException carrying the default code from GetWin32ErrorCode.
                if (remotePath.Length == 0)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(17991);
                    exc.Details = StringTable.Get(36098);
                    throw exc;
                }

                // Rejects a path that contains a character from Constants; it reuses the Details
                // text of the empty-path check with a different code.
                if (remotePath.IndexOf((char)Constants.Get(17995)) != Constants.Get(17999))
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18003);
                    exc.Details = StringTable.Get(36098);
                    throw exc;
                }

                // Without localPath, the remote path string is reused as the local target.
                if (localPath == null)
                {
                    long transferred = ftp.GetFile(remotePath,remotePath);
                }
                else
                {
                    long transferred = ftp.GetFile(remotePath,localPath);
                }

                try
                {
                    if (modifiedTime.HasValue)
                    {
                        if (modifiedTime.HasValue)
                        {
                            // Uses the same fallback target as GetFile, so the timestamps land on
                            // the file just written. Errors are swallowed, so a finished transfer
                            // is not reported as failed.
                            File.SetLastWriteTime(localPath ?? remotePath, modifiedTime.Value);
                            File.SetCreationTime(localPath ?? remotePath, modifiedTime.Value);
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                if (Progress != null)
                    Progress(Constants.Get(18007),Constants.Get(18011),Constants.Get(18015));
                throw ConvertException(ex);
            }
            finally
            {
                // Also runs after the catch block has reported, so a failed download produces two
                // Progress calls.
                if (Progress != null)
                    Progress(Constants.Get(18019),Constants.Get(18023),Constants.Get(18027));
            }
        }

        /// <summary>
        /// targetPath falls back to localPath when remotePath is null, empty or whitespace, so
        /// Upload("a.bin") stores the file under the same name on the server. The checks run in
        /// this order: connection, empty paths, two forbidden characters in either path, then local
        /// existence. PutFile runs only after all of them pass. Progress reporting in catch and
        /// finally matches Download.
        /// </summary>
        public override void Upload(string localPath, string remotePath = null, DateTime? modifiedTime = null)
        {
            try
            {
                string targetPath = ((remotePath != null) && (remotePath.Trim().Length != 0)) ? remotePath : localPath;

                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18031);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }

                // A null localPath makes Trim throw here, or earlier through targetPath when
                // remotePath is also blank; the exception is converted like any other error.
                if ((targetPath.Trim().Length == 0) || (localPath.Trim().Length == 0))
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18035);
                    exc.Details = StringTable.Get(36173);
                    throw exc;
                }

                if ((targetPath.IndexOf((char)Constants.Get(18039)) != Constants.Get(18043)) || (localPath.IndexOf((char)Constants.Get(18047)) != Constants.Get(18051)))
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18055);
                    exc.Details = StringTable.Get(36244);
                    throw exc;
                }

                if ((targetPath.IndexOf((char)Constants.Get(18059)) != Constants.Get(18063)) || (localPath.IndexOf((char)Constants.Get(18067)) != Constants.Get(18071)))
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18075);
                    exc.Details = StringTable.Get(36378);
                    throw exc;
                }

                if (!File.Exists(localPath))
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18079);
                    // Details embeds localPath between two fixed StringTable fragments.
                    exc.Details = StringTable.Get(16420) + localPath + StringTable.Get(36512);
                    throw exc;
                }

                long transferred = ftp.PutFile(localPath,targetPath);

                try
                {
                    // The remote timestamp is set as best effort; a server that refuses it does
                    // not fail the upload.
                    if (modifiedTime.HasValue)
                    {
                        if (modifiedTime.HasValue)
                            ftp.SetFileDateTime(targetPath,modifiedTime.Value);
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                if (Progress != null)
                    Progress(Constants.Get(18083),Constants.Get(18087),Constants.Get(18091));
                throw ConvertException(ex);
            }
            finally
            {
                if (Progress != null)
                    Progress(Constants.Get(18095),Constants.Get(18099),Constants.Get(18103));
            }
        }

        /// <summary>
        /// Builds a regular expression from the mask. Regex.Escape makes every character of the
        /// mask literal, then two substrings of the escaped text are replaced by other StringTable
        /// text, and the result is wrapped in a prefix and suffix from StringTable. A new Regex is
        /// built on each call, so listing methods build one per listed item.
        /// </summary>
        private bool MatchesMask(string name, string mask)
        {
            Regex regex = new Regex(StringTable.Get(1767) + Regex.Escape(mask).Replace(StringTable.Get(1770),StringTable.Get(1775)).Replace(StringTable.Get(1780),StringTable.Get(1)) + StringTable.Get(1785),(RegexOptions)Constants.Get(18107));
            return regex.IsMatch(name);
        }

        public override void SetRetryCount(int value)
        {
            try
            {
                ftp.MaxUploadSpeed = value;
                ftp.MaxDownloadSpeed = value;
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        /// <summary>
        /// Lists the current remote directory and compares each file entry's Name with remotePath
        /// using string.Equals, which is ordinal and case-sensitive. The result therefore depends
        /// on the working directory set by ChangeDirectory, and a directory with that name does not
        /// count. Progress gets the same catch and finally reports as in Download.
        /// </summary>
        public override bool Exists(string remotePath)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18111);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }

                if (remotePath.Length == 0)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18115);
                    exc.Details = StringTable.Get(36545);
                    throw exc;
                }

                if (remotePath.IndexOf((char)Constants.Get(18119)) != Constants.Get(18123))
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18127);
                    exc.Details = StringTable.Get(36545);
                    throw exc;
                }

                // Second forbidden-character check; its Details text differs from the first
                // check's.
                if (remotePath.IndexOf((char)Constants.Get(18131)) != Constants.Get(18135))
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18139);
                    exc.Details = StringTable.Get(36173);
                    throw exc;
                }

                // GetList fetches the whole listing in one call; the loop returns at the first
                // matching file.
                foreach (Rebex.Net.FtpItem item in ftp.GetList())
                {
                    if (item.IsFile)
                    {
                        if (item.Name.Equals(remotePath))
                        {
                            return Constants.Get(18143) != 0;
                        }
                    }
                }
                return Constants.Get(18147) != 0;
            }
            catch (Exception ex)
            {
                if (Progress != null)
                    Progress(Constants.Get(18151),Constants.Get(18155),Constants.Get(18159));
                throw ConvertException(ex);
            }
            finally
            {
                if (Progress != null)
                    Progress(Constants.Get(18163),Constants.Get(18167),Constants.Get(18171));
            }
        }

        /// <summary>
        /// Removes a single file; directories go through RemoveDirectory.
        /// </summary>
        public override void Delete(string path)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18175);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }
                ftp.DeleteFile(path);
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        public override long GetSize(string path)
        {
            // The starting value is never returned on failure, because every failure path throws;
            // it is returned only after GetFileLength succeeds.
            long size = Constants.Get(18179);
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18183);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }
                size = ftp.GetFileLength(path);
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
            return size;
        }

        public override void Rename(string oldPath, string newPath)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18187);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }

                // Both paths are passed to the server unchanged, so relative names resolve against
                // the remote working directory.
                ftp.Rename(oldPath,newPath);
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        public override DateTime GetModifiedTime(string path)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18191);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }

                // The value comes straight from the library, with no time-zone handling here.
                return ftp.GetFileDateTime(path);
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        public override void SetModifiedTime(string path, DateTime time)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18195);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }
                // Unlike Upload, errors from setting the timestamp are not swallowed and reach the
                // caller as ArchiveException.
                ftp.SetFileDateTime(path,time);
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        /// <summary>
        /// Returns the names of file entries in the current remote directory, in the server's
        /// listing order. A null mask, or one no longer than a length from Constants, disables
        /// filtering. Otherwise each name has to pass MatchesMask.
        /// </summary>
        public override List<string> ListFiles(string mask = "")
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18199);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }

                List<string> names = new List<string>();

                foreach (Rebex.Net.FtpItem item in ftp.GetList())
                {
                    if (item.IsFile)
                    {
                        if ((mask == null) || (mask.Length <= Constants.Get(18203)) || MatchesMask(item.Name,mask))
                        {
                            names.Add(item.Name);
                        }
                    }
                }

                return names;

            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        public override string GetCurrentDirectory()
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18207);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }
                string directory = ftp.GetCurrentDirectory();
                // Appends StringTable text when the last character differs from a character from
                // Constants. An empty reply makes Last() throw InvalidOperationException, which is
                // converted like any other error.
                if (directory.Last() != Constants.Get(18211))
                {
                    directory += StringTable.Get(2875);
                }
                workingDirectory = directory;
                return directory;
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        /// <summary>
        /// After changing directory, the path is read back from the server instead of storing the
        /// argument. workingDirectory then holds the server's form of the path, without the suffix
        /// that GetCurrentDirectory appends.
        /// </summary>
        public override void ChangeDirectory(string directory)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18215);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }
                ftp.ChangeDirectory(directory);
                workingDirectory = ftp.GetCurrentDirectory();
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        public override void CreateDirectory(string directory)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18219);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }

                // The reply text returned by CreateDirectory is discarded; only exceptions signal
                // failure.
                string createResult = ftp.CreateDirectory(directory);
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        public override void RemoveDirectory(string directory)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18223);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }
                // Directories are removed by name; any server refusal surfaces as a converted
                // exception.
                ftp.RemoveDirectory(directory);
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        public override bool DirectoryExists(string directory)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18227);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }

                // Asked of the server directly, rather than searched in a listing as Exists does
                // for files.
                return ftp.DirectoryExists(directory);
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        /// <summary>
        /// Mirrors ListFiles but keeps directory entries, with the same mask rules.
        /// </summary>
        public override List<string> ListDirectories(string mask = "")
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18231);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }

                List<string> names = new List<string>();

                foreach (Rebex.Net.FtpItem item in ftp.GetList())
                {
                    if (item.IsDirectory)
                    {
                        if ((mask == null) || ((mask.Length <= Constants.Get(18235)) || MatchesMask(item.Name,mask)))
                        {
                            names.Add(item.Name);
                        }
                    }
                }

                return names;
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        /// <summary>
        /// Sends command verbatim and returns only the numeric reply code as a string, so a code of
        /// 200 becomes "200"; the reply text is dropped.
        /// </summary>
        public string SendRawCommand(string command)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18239);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }
                ftp.SendCommand(command);
                int code = ftp.ReadResponse().Code;
                return code.ToString();
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        public void SetRestartOffset(long offset, string path)
        {
            try
            {
                if (!ftp.IsConnected)
                {
                    ArchiveException exc = new ArchiveException();
                    exc.ErrorCode = Constants.Get(18243);
                    exc.Details = StringTable.Get(36041);
                    throw exc;
                }
            }
            catch (Exception ex)
            {
                throw ConvertException(ex);
            }
        }

        /// <summary>
        /// Updates the library setting and the mirrored passiveMode field together.
        /// </summary>
        public void SetPassiveMode(bool enabled)
        {
            ftp.Passive = enabled;
            passiveMode = enabled;
        }

        /// <summary>
        /// Turns any exception into an ArchiveException. An ArchiveException is returned as it is,
        /// keeping the codes set by the checks above. The type tests compare exact types, so
        /// subclasses of the library exceptions fall through to the generic branch at the end.
        /// </summary>
        private ArchiveException ConvertException(Exception error)
        {
            // return this exception if it is alredy in right type
            if (error.GetType() == typeof(ArchiveException)) return error as ArchiveException;
            if ((error.GetType() == typeof(Rebex.Net.FtpException)) && ((error as Rebex.Net.FtpException).ProtocolCode != null))
            {
                Rebex.Net.FtpException ftpException = error as Rebex.Net.FtpException;
                ArchiveException exc = new ArchiveException();
                if (ftpException.ProtocolCode == null)
                {
                    exc.ErrorCode = GetWin32ErrorCode(ftpException);
                }
                else
                {
                    // TryParse writes 0 into ErrorCode when ProtocolCode is not an integer, and
                    // the code is then only the Constants offset. For example, "550" gives 550
                    // plus that offset.
                    int.TryParse(ftpException.ProtocolCode, out exc.ErrorCode);
                    exc.ErrorCode += Constants.Get(18247);
                }
                exc.Details = ftpException.ProtocolMessage;
                return exc;
            }

            // An FtpException without a protocol code is treated as a NetworkSessionException. A
            // non-default Status becomes a Constants value plus the status's integer value.
            if ((error.GetType() == typeof(Rebex.Net.FtpException)) && ((error as Rebex.Net.FtpException).ProtocolCode == null) && ((error as Rebex.Net.NetworkSessionException).Status != default(Rebex.Net.NetworkSessionExceptionStatus)))
            {
                Rebex.Net.NetworkSessionException exception = (error as Rebex.Net.NetworkSessionException);
                ArchiveException exc = new ArchiveException();
                exc.ErrorCode = Constants.Get(18251) + (int)exception.Status;
                exc.Details = exception.Message;
                // The inner message is appended after a StringTable separator, so the lower-level
                // cause is kept in Details.
                if (exception.InnerException != null) exc.Details += StringTable.Get(13648) + exception.InnerException.Message;
                return exc;
            }

            // With a default Status there is no status to encode, so the code comes from
            // GetWin32ErrorCode instead.
            if ((error.GetType() == typeof(Rebex.Net.FtpException)) && ((error as Rebex.Net.FtpException).ProtocolCode == null) && ((error as Rebex.Net.NetworkSessionException).Status == default(Rebex.Net.NetworkSessionExceptionStatus)))
            {
                Rebex.Net.NetworkSessionException exception = (error as Rebex.Net.NetworkSessionException);
                ArchiveException exc = new ArchiveException();
                exc.ErrorCode = GetWin32ErrorCode(error);
                exc.Details = exception.Message;
                if (exception.InnerException != null) exc.Details += StringTable.Get(13648) + exception.InnerException.Message;
                return exc;
            }

            // Covers a plain NetworkSessionException with default Status. One with a non-default
            // status reaches the generic branch below, which also uses GetWin32ErrorCode.
            if ((error.GetType() == typeof(Rebex.Net.NetworkSessionException)) && ((error as Rebex.Net.NetworkSessionException).Status == default(Rebex.Net.NetworkSessionExceptionStatus)))
            {
                Rebex.Net.NetworkSessionException exception = (error as Rebex.Net.NetworkSessionException);
                ArchiveException exc = new ArchiveException();
                exc.ErrorCode = GetWin32ErrorCode(error);
                exc.Details = exception.Message;
                if (exception.InnerException != null) exc.Details += StringTable.Get(13648) + exception.InnerException.Message;
                return exc;
            }

            // some other exception
            ArchiveException result = new ArchiveException();
            // Any other exception keeps its message, and its inner message if there is one, and
            // gets a code from GetWin32ErrorCode.
            result.Details = error.Message;
            result.ErrorCode = GetWin32ErrorCode(error);
            if (error.InnerException != null)
                result.Details += StringTable.Get(13648) + error.InnerException.Message;
            return result;
        }

        /// <summary>
        /// Looks for a Win32Exception in the exception itself, then one level down in
        /// InnerException, and returns its NativeErrorCode. Otherwise it returns the default from
        /// Constants. Deeper nesting is not searched, and a null InnerException just yields null
        /// from the cast.
        /// </summary>
        private int GetWin32ErrorCode(Exception e)
        {
            int code = Constants.Get(18255);
            System.ComponentModel.Win32Exception win32exeption = (e as System.ComponentModel.Win32Exception);

            if (win32exeption == null)
                win32exeption = (e.InnerException as System.ComponentModel.Win32Exception);

            if (win32exeption != null)
                code = win32exeption.NativeErrorCode;

            return code;
        }

        /// <summary>
        /// Throttles library progress events before they reach Progress. An event is forwarded when
        /// more than progressInterval has passed since the last forwarded one, or when it is the
        /// first (0 bytes) or last (all bytes) event. With a one-second interval and events every
        /// 100 ms, that is about one report per second plus the start and end.
        /// </summary>
        private void OnTransferProgressChanged(object sender, Rebex.Net.FtpTransferProgressChangedEventArgs e)
        {
            // A completion event reporting zero speed is dropped, so only a completion event with
            // a non-zero speed is forwarded.
            if ((e.BytesTransferred == e.BytesTotal) && (e.BytesPerSecond == 0)) return;
            if ((DateTime.Now - lastProgressTime > progressInterval) || (e.BytesTransferred == 0) || (e.BytesTransferred == e.BytesTotal))
            {
                // Reset only when a report is forwarded, so skipped events do not delay the next
                // one.
                lastProgressTime = DateTime.Now;
                if (Progress != null)
                    Progress(e.BytesTransferred,e.BytesTotal,e.BytesPerSecond);
            }
        }

        private void OnTraversing(object sender, Rebex.Net.FtpTraversingEventArgs e)
        {

        }

        private void OnProblemDetected(object sender, Rebex.Net.FtpProblemDetectedEventArgs e)
        {

        }

        /// <summary>
        /// Chooses between two library transfer modes from Constants according to the flag.
        /// </summary>
        public void SetTransferMode(bool enabled)
        {
            if (enabled)
            {
                ftp.TransferMode = (Rebex.Net.FtpTransferMode)Constants.Get(18259);
                return;
            }
            ftp.TransferMode = (Rebex.Net.FtpTransferMode)Constants.Get(18263);
        }

        /// <summary>
        /// Binary selects one library transfer type. Any other kind whose integer value equals a
        /// value from Constants selects a second type. Every other value returns without changing
        /// TransferType.
        /// </summary>
        public void SetTransferType(TransferKind kind)
        {
            if (kind != TransferKind.Binary)
            {
                if ((int)kind != Constants.Get(18267))
                {
                    return;
                }
                ftp.TransferType = (Rebex.Net.FtpTransferType)Constants.Get(18275);
                return;
            }
            ftp.TransferType = (Rebex.Net.FtpTransferType)Constants.Get(18271);
        }

        /// <summary>
        /// SetTransferType compares these integer values against Constants, so renumbering them
        /// changes which transfer type is chosen.
        /// </summary>
        public enum TransferKind { Binary = 0, Ascii = 1 };
    }
}
