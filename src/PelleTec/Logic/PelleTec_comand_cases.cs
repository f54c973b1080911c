/*
 * Implements script commands that each reconfigure or query the shared ftpClient and report the
 * outcome as a string: an empty string on success, "1" or "0" for the connection test, and
 * otherwise whatever ExceptionHandler returns for the caught exception. SetProtocol replaces
 * ftpClient with a new client instance and carries over the old client's Progress and LogMessage
 * handlers and its DefaultTimeout value. SetPort writes DefaultTimeout and sets keepPartialFiles
 * to true. A later SetProtocol reads that flag to choose between keeping the carried value and
 * writing a per-protocol default, so the order of SET PORT and protocol switches matters. A nested
 * ExclusionList validates and normalizes remote exclusion entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using App.Archive;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        //METHODS USED IN THE SCRIPT
        protected string SetProtocol(ProtocolType protocol)
        {
            try
            {
                //The only thing that should change while creating new client 
                //is creating new instance of client and assigning 
                //that to the ftpClient.
                StorageBackend.ProgressHandler progress_handler = this.ftpClient.Progress;
                StorageBackend.LogHandler log_handler = this.ftpClient.LogMessage;
                // port holds the old client's DefaultTimeout so it can be written back onto the
                // new client when keepPartialFiles is true, e.g. after SET PORT 2121 a switch to
                // SFTP keeps 2121 instead of 22.
                int port = this.ftpClient.DefaultTimeout;

                // A protocol value with no matching case leaves the switch without touching
                // anything and still returns "", so the existing client stays in place.
                switch (protocol)
                {
                    case ProtocolType.FTP:
                        //FTP VERSION
                        ShowMessage("Switching connection protocol to FTP...", MessageStyle.Info);
                        ShowMessage("Using FTP_CLIENT_PROTOCOL_COMMUNICATOR", MessageStyle.Info);
                        
                        // The handlers are reattached right after construction, so the new client
                        // reports progress and log messages through the same delegates as the old
                        // one.
                        this.ftpClient = new FtpTransferClient();
                        ftpClient.Progress = progress_handler;
                        ftpClient.LogMessage = log_handler;
                        
                        // Within this code keepPartialFiles is set to true only by SetPort; while
                        // it is false, each case writes the protocol's default (21 here) to
                        // DefaultTimeout.
                        if (!this.keepPartialFiles)
                        {
                            //when port was not explicitly set, use default value
                            ShowMessage("Setting port to default value (21)...", MessageStyle.Warning);
                            ((FtpTransferClient)ftpClient).DefaultTimeout = 21;
                        }
                        else //set user defined port
                        {
                            ((FtpTransferClient)ftpClient).DefaultTimeout = port;
                        }
                        break;
                    case ProtocolType.FTPS:
                        //FTPS DEFAULT VERSION = EXPLICIT
                        ShowMessage("Switching connection protocol to FTPS_DEFAULT(explicit)...", MessageStyle.Info);
                        ShowMessage("Using FTP_CLIENT_PROTOCOL_COMMUNICATOR", MessageStyle.Info);
                
                        // SECURITY is set before the handlers are attached; this case uses the
                        // same explicit mode and default of 21 as FTPS_EXPLICIT.
                        this.ftpClient = new FtpStorageProvider();
                        ((FtpStorageProvider)ftpClient).SECURITY = FtpStorageProvider.ConnectionMode.ENCRYPTED_EXPLICIT;
                        
                        ftpClient.Progress = progress_handler;
                        ftpClient.LogMessage = log_handler;

                        if (!this.keepPartialFiles)
                        {
                            //when port was not explicitly set, use default value
                            ShowMessage("Setting port to default value (21)...", MessageStyle.Warning);
                            ((FtpStorageProvider)ftpClient).DefaultTimeout = 21;
                        }
                        else //set user defined port
                        {
                            ((FtpStorageProvider)ftpClient).DefaultTimeout = port;
                        }
                        break;

                    case ProtocolType.FTPS_IMPLICIT: //FTPS VERSION
                        ShowMessage("Switching connection protocol to FTPS(IMPLICIT)...", MessageStyle.Info);
                        ShowMessage("Using FTP_CLIENT_PROTOCOL_COMMUNICATOR", MessageStyle.Info);
                        
                        // Implicit mode is the only FTPS case whose default is 990 rather than 21.
                        this.ftpClient = new FtpStorageProvider();
                        ((FtpStorageProvider)ftpClient).SECURITY = FtpStorageProvider.ConnectionMode.ENCRYPTED_IMPLICIT;

                        ftpClient.Progress = progress_handler;
                        ftpClient.LogMessage = log_handler;

                        if (!this.keepPartialFiles)
                        {
                            //when port was not explicitly set, use default value
                            ShowMessage("Setting port to default value (990)...", MessageStyle.Warning);
                            ((FtpStorageProvider)ftpClient).DefaultTimeout = 990;
                        }
                        else //set user defined port
                        {
                            ((FtpStorageProvider)ftpClient).DefaultTimeout = port;
                        }

                        break;
                    
                    case ProtocolType.FTPS_EXPLICIT: //FTPS VERSION
                        ShowMessage("Switching connection protocol to FTPS(EXPLICIT)...", MessageStyle.Info);
                        ShowMessage("Using FTP_CLIENT_PROTOCOL_COMMUNICATOR", MessageStyle.Info);
           

                        this.ftpClient = new FtpStorageProvider();
                        ((FtpStorageProvider)ftpClient).SECURITY = FtpStorageProvider.ConnectionMode.ENCRYPTED_EXPLICIT;

                        ftpClient.Progress = progress_handler;
                        ftpClient.LogMessage = log_handler;

                        if (!this.keepPartialFiles)
                        {
                            //when port was not explicitly set, use default value
                            ShowMessage("Setting port to default value (21)...", MessageStyle.Warning);
                            ((FtpStorageProvider)ftpClient).DefaultTimeout = 21;
                        }
                        else //set user defined port
                        {
                            ((FtpStorageProvider)ftpClient).DefaultTimeout = port;
                        }
                        break;
                    case ProtocolType.FTPS_EXPLICIT_ENCRYPT_DATA: //FTPS VERSION
                        ShowMessage("Switching connection protocol to FTPS(EXPLICIT and EncryptData=True)...", MessageStyle.Info);
                        ShowMessage("Using FTP_CLIENT_PROTOCOL_COMMUNICATOR", MessageStyle.Info);
       
                        // Like FTPS_EXPLICIT, this case sets only ENCRYPTED_EXPLICIT on the
                        // provider and differs only in its message text.
                        this.ftpClient = new FtpStorageProvider();
                        ((FtpStorageProvider)ftpClient).SECURITY = FtpStorageProvider.ConnectionMode.ENCRYPTED_EXPLICIT;

                        ftpClient.Progress = progress_handler;
                        ftpClient.LogMessage = log_handler;

                        if (!this.keepPartialFiles)
                        {
                            //when port was not explicitly set, use default value
                            ShowMessage("Setting port to default value (21)...", MessageStyle.Warning);
                            ((FtpStorageProvider)ftpClient).DefaultTimeout = 21;
                        }
                        else //set user defined port
                        {
                            ((FtpStorageProvider)ftpClient).DefaultTimeout = port;
                        }
                        break;
                
                    case ProtocolType.SFTP: //SFTP VERSION
                        ShowMessage("Switching connection protocol to SFTP...", MessageStyle.Info);
                        ShowMessage("Using SFTP_CLIENT_PROTOCOL_COMMUNICATOR", MessageStyle.Info);
                        
                        // SFTP uses SftpStorage and falls back to 22 when no port was set.
                        this.ftpClient = new SftpStorage();

                        ftpClient.Progress = progress_handler;
                        ftpClient.LogMessage = log_handler;

                        if (!this.keepPartialFiles)
                        {
                            //when port was not explicitly set, use default value
                            ShowMessage("Setting port to default value (22)...", MessageStyle.Warning);
                            ((SftpStorage)ftpClient).DefaultTimeout = 22;
                        }
                        else //set user defined port
                        {
                            ((SftpStorage)ftpClient).DefaultTimeout = port;
                        }

                        break;
                        
                }

                return ""; //OK, no exception thrown
            }
            catch(Exception ex) 
            {
                // Any exception, including a failed cast or a null client, becomes the returned
                // message; if the failure happens after construction, ftpClient already points to
                // the new instance.
                return ExceptionHandler(ex, "Setting protocol failed.", false); 
            }
        }

        protected string SetPort(string param)
        {
            try
            {
                ShowMessage("Setting port to " + param + "...", MessageStyle.Info);

                int port_number;

                // The order of checks decides the error code: text such as "abc" or "2.5" gives
                // -2, and parsed numbers outside 1..65535 such as "0" or "70000" give -1;
                // int.TryParse also rejects values beyond int range, so "99999999999" gives -2.
                if (!int.TryParse(param, out port_number))
                {
                    throw new PelleTecCommandException() { error_message = "Invalid value when parsing port.", error_code = -2 };
                }

                if (port_number > 65535 || port_number < 1)
                {
                    throw new PelleTecCommandException() { error_message = "Invalid value when parsing port.", error_code = -1 };
                }

                ShowMessage("Port set to: " + param, MessageStyle.Success);
                
                // This is an exact type comparison rather than an is check, so a subclass of one
                // of these three client types does not match and reaches the -3 branch.
                if (this.ftpClient.GetType() == typeof(FtpTransferClient))
                {
                    ((FtpTransferClient)ftpClient).DefaultTimeout = port_number;
                }
                else if (this.ftpClient.GetType() == typeof(SftpStorage))
                {
                    ((SftpStorage)ftpClient).DefaultTimeout = port_number;
                }
                else if (this.ftpClient.GetType() == typeof(FtpStorageProvider))
                {
                    ((FtpStorageProvider)ftpClient).DefaultTimeout = port_number;
                }
                else
                {
                    throw new PelleTecCommandException() { error_message = "Setting port failed.", error_code = -3  };
                }

                // Setting keepPartialFiles here makes later SetProtocol calls copy this port to
                // the new client instead of the protocol default; when any check above throws, the
                // flag stays unchanged.
                this.keepPartialFiles = true;

                return ""; //OK, no exception thrown
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "Command 'SET PORT' failed (script syntax might not be semantically correct).", false);
            }
        }

        protected string SetTimeout(string param)
        {
            try
            {
                ShowMessage("Setting timeout to " + param + "...", MessageStyle.Info);

                int timeout_value;

                // This follows the same pattern as SetPort: "abc" gives -4, "-1" gives -5, and 0
                // passes through to the client.
                if (!int.TryParse(param, out timeout_value))
                {
                    throw new PelleTecCommandException() { error_message = "Invalid value when parsing timeout.", error_code = -4 };
                }

                if (timeout_value < 0) //min 0 for infite timeout
                {
                    throw new PelleTecCommandException() { error_message = "Invalid value when parsing timeout.", error_code = -5 };
                }

                ShowMessage("Timeout set to: " + param + " (milliseconds).", MessageStyle.Success);

                // The timeout is applied through the client's own SetTimeout method and is not
                // among the values SetProtocol copies to a replacement client.
                this.ftpClient.SetTimeout(timeout_value); //set timeout externally

                return ""; //OK, no exception thrown
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "Command 'SET TIMEOUT' failed (script syntax might not be semantically correct).", false);
            }
        }

        protected string IsConnected()
        {
            try
            {
                ShowMessage("Testing if connection is active...", MessageStyle.Info);

                // The results are strings so they fit the same string result channel as the other
                // commands; an exception from IsConnected goes to the handler instead of producing
                // "0".
                if (this.ftpClient.IsConnected())
                {
                    ShowMessage("Active connection test OK.", MessageStyle.Success);

                    return "1"; //1 signalizes that connection is active 
                }
                else
                {
                    ShowMessage("There is NO active connection.", MessageStyle.Warning);

                    return "0"; //0 signalizes no connection to server
                }
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "Command 'IS CONNECTED' failed (script syntax might not be semantically correct).", false); 
            }
        }

        protected string SetKeyFile(string key_file_path_param)
        {
            try
            {
                ShowMessage("Path to key file set to: " + key_file_path_param + "...", MessageStyle.Info);

                // The pattern matches a path that starts with "./" or ".\", or that contains a
                // separator, a dot and a separator with either slash kind on each side, e.g.
                // "keys\.\id" or "a/.\b".
                Regex self_path_link_filter = new Regex(@"(^\.[\\\/])|((\\|\/)\.(\\|\/))", RegexOptions.IgnoreCase);

                // A path with one of those dot segments is rejected with -6, so "./keys/id_rsa"
                // fails while a plain "keys/id_rsa" passes.
                if (self_path_link_filter.IsMatch(key_file_path_param))
                {
                    throw new PelleTecCommandException() { error_message = "The path to the key file does not use the correct format.", error_code = -6 };
                }

                // File.Exists returns false for a directory or an inaccessible path, so such a
                // path ends in -7 rather than an exception.
                if (!File.Exists(key_file_path_param))
                {
                    throw new PelleTecCommandException() { error_message = "The path to the key file does not exist. Takeover of file failed.", error_code = -7 };
                }

                ShowMessage("The path to key file was set to: " + key_file_path_param + " successfully.", MessageStyle.Success);

                // keyFilePath changes only after both checks pass, so a failed SET KEYFILE keeps
                // the previous path.
                this.keyFilePath = key_file_path_param;

                return ""; //OK, no exception thrown
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "Command 'SET KEYFILE' failed (script syntax might not be semantically correct).", false);
            }
        }

    public partial class ExclusionList
    {
        private List<ExclusionEntry> localExclusions = new List<ExclusionEntry>();
        /// <summary>
        /// downloadEntries receives the entries from AddItemRemote, keeps insertion order and
        /// accepts duplicates.
        /// </summary>
        private List<ExclusionEntry> downloadEntries = new List<ExclusionEntry>();

        public ExclusionList() { }

        /// <summary>
        /// Both arguments are validated before anything is stored, so a rejected call leaves
        /// downloadEntries unchanged; a null name or path throws NullReferenceException from
        /// Contains rather than a PelleTecCommandException.
        /// </summary>
        public void AddItemRemote(bool is_dirname, string filename_or_dirname, string path)
        {
            // Only the name is checked for '/', so a name containing '\\' passes this check.
            if (filename_or_dirname.Contains('/'))
            {
                throw new PelleTecCommandException() { error_message = "The filename or directory name must not contain '/' characters.", error_code = -9 };
            }

            if (path.Contains('\\'))
            {
                throw new PelleTecCommandException() { error_message = "For remote path use only '/' characters for delimmiting directories, i.e. path/to/my/dir.", error_code = -10 };
            }

            // For example, "path/to/dir" becomes "path/to/dir/", "a/b///" becomes "a/b/", "/"
            // stays "/", and "" stays "", so an empty path gets no trailing slash.
            if (path.Length > 0)
            {
                path = path.TrimEnd('/') + '/'; //end the path with a single '/' if there is something in front of it
            }

            downloadEntries.Add(new ExclusionEntry() { is_dirname = is_dirname, file_or_dirname = filename_or_dirname, path = path });
        }
    }

    }
}
