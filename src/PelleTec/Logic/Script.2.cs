/*
 * Runs script commands against the remote server through the shared ftpClient, plus one local
 * file-size query. The remote commands follow one pattern: show a message, check the connection,
 * remember the current remote directory, enter the directory from SeparatePath, do the work and
 * change back. On any exception they try to restore the remembered directory, ignore failures
 * while doing so, and return ExceptionHandler's string instead of throwing. ChModAux does the
 * per-file work for ChMod and recurses into subdirectories with paired ChangeDirectory calls. The
 * client-specific calls dispatch on the client's exact runtime type.
 */
using Rebex;
using Rebex.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using App.Archive;
namespace PelleTec.Logic
{
	public abstract partial class Script
	{
		/////////////////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////////////////
		//// 	PelleTec COMMANDS
		/////////////////////////////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////////////////
		#region PelleTec Commands
		/// <summary>
		/// Changes file protection
		/// </summary>
		/// <remarks>
		/// if subdirs=true, it will also chmod all subdirectories
		/// </remarks>
		protected string ChMod(string mode, string file, bool subdirs)
		{
			// Starts empty so the catch block always has a defined value to test before it tries
			// to restore the directory.
			string currentDir = "";
			try {
                // The two messages differ only in their trailing string, which is chosen by the
                // subdirs flag.
                if (subdirs) {
                    ShowMessage(StringTable.GetString(3877) + mode + StringTable.GetString(3002) + file + StringTable.GetString(3892), MessageStyle.Blue, null);
                }
                else {
                    ShowMessage(StringTable.GetString(3877) + mode + StringTable.GetString(3002) + file + StringTable.GetString(1813), MessageStyle.Blue, null);
                }
                // The command fails here before validating the mode. The exception goes to this
                // method's own catch, so the caller gets ExceptionHandler's string rather than an
                // exception.
                if (!ftpClient.IsConnected()) {
                    throw new PelleTecCommandException {
                        error_message = StringTable.GetString(2318),
                        error_code = Constants.GetValue(5903)
                    };
                }
                // Every character of mode must equal one of eight allowed Constants values, and
                // any other character throws. An empty mode passes this loop and is left to the
                // length check.
                foreach (char letter in mode.ToCharArray()) {
                    if (letter != Constants.GetValue(5911) && letter != Constants.GetValue(5915) &&
                        letter != Constants.GetValue(5919) &&
                        letter != Constants.GetValue(5923) &&
                        letter != Constants.GetValue(5927) &&
                        letter != Constants.GetValue(5931) &&
                        letter != Constants.GetValue(5935) &&
                        letter != Constants.GetValue(5939)) {
                        throw new PelleTecCommandException {
                            error_message = mode + StringTable.GetString(3913),
                            error_code = Constants.GetValue(5943)
                        };
                    }
                }
                // Runs after the character check, so a mode with both a bad character and a wrong
                // length reports the character error code.
                if (mode.Length != Constants.GetValue(5951)) {
                    throw new PelleTecCommandException {
                        error_message = mode + StringTable.GetString(3913),
                        error_code = Constants.GetValue(5955)
                    };
                }
                // Keeps this default if parsing fails, because the empty catch swallows format and
                // overflow errors. Convert.ToInt32 reads the text as decimal, so "755" becomes the
                // integer 755.
                int newmode_int = Constants.GetValue(5959);
                try {
                    newmode_int = System.Convert.ToInt32(mode);
                }
                catch { }
                // Checks one character near the end of file. When it matches, the mode is applied
                // to file directly and the method returns before currentDir is read, so no
                // directory is entered or restored. An empty file throws an index error, which the
                // catch handles.
                if (file[file.Length - Constants.GetValue(5963)] == Constants.GetValue(5967)) {
                    ShowMessageFileOrFolderAction(StringTable.GetString(4081), string.Empty, file, Constants.GetValue(5971) != 0, Constants.GetValue(5975));
                    // Compares exact types, so a subclass of any of these client types falls
                    // through to the exception.
                    if (ftpClient.GetType() == typeof(FtpTransferClient))
                    {
                        ((FtpTransferClient)ftpClient).SetRestartOffset(newmode_int, file);
                    }
                    else if (ftpClient.GetType() == typeof(SftpStorage))
                    {
                        ((SftpStorage)ftpClient).SetFileLength(newmode_int, file);
                    }
                    else if (ftpClient.GetType() == typeof(FtpStorageProvider))
                    {
                        ((FtpStorageProvider)ftpClient).ResumeTransfer(newmode_int, file);
                    }
                    else {
                        throw new PelleTecCommandException
                        {
                            error_message = StringTable.GetString(4138),
                            error_code = Constants.GetValue(5979)
                        };
                    }
                    return StringTable.GetString(1993);
                }
                // Read only after the connection check, so the catch block has a value to pass
                // back to ChangeDirectory if a later step fails.
                currentDir = ftpClient.GetCurrentDirectory();
                string filename;
                string dir;
                // The first output is held in filename and entered as a directory. The second,
                // dir, is what ChModAux receives as its name or pattern.
                SeparatePath(file, out filename, out dir);
                if (filename.Length > Constants.GetValue(5983)) {
                    ftpClient.ChangeDirectory(filename);
                }
                // A false result only shows a red message when HasPathSeparator(dir) is true.
                // Otherwise it is a hard error.
                if (!ChModAux(newmode_int, dir, subdirs)) {
                    if (HasPathSeparator(dir)) {
                        ShowMessage(StringTable.GetString(4211) + dir + StringTable.GetString(1), MessageStyle.Red, null);
                    }
                    else {
                        throw new PelleTecCommandException
                        {
                            error_message = mode + StringTable.GetString(4284) + dir + StringTable.GetString(4311),
                            error_code = Constants.GetValue(5991)
                        };
                    }
                }
                // Mirrors the earlier length check, so the directory is restored only on the path
                // that changed it.
                if (filename.Length > Constants.GetValue(5995)) {
                    ShowMessage(StringTable.GetString(4332) + currentDir, MessageStyle.Blue, null);
                    ftpClient.ChangeDirectory(currentDir);
                }
				return StringTable.GetString(1993);
            }
			catch (Exception ex)
			{
				// Nested try so a failed restore cannot replace the original exception passed to
				// ExceptionHandler.
				try {
                    if (currentDir.Length > Constants.GetValue(6003))
					{
						ftpClient.ChangeDirectory(currentDir);
					}
                }
                catch { }
				return ExceptionHandler(ex, StringTable.GetString(4359), Constants.GetValue(6007) != 0);
			}
		}

		/// <summary>
		/// recursively set file access rights
		/// </summary>
		protected bool ChModAux(long mode, string wildcard_exp_or_filename, bool subdirs)
		{
			// Returned unchanged when a pattern matches no files and subdirs is false.
			bool changed = Constants.GetValue(6011) != 0;

			try {
                // A target without a path separator gets the mode applied once, and the method
                // returns without listing or recursing, so subdirs has no effect.
                if (!HasPathSeparator(wildcard_exp_or_filename)) {
                    if (ftpClient.GetType() == typeof(FtpTransferClient))
                    {
                        ((FtpTransferClient)ftpClient).SetRestartOffset(mode, wildcard_exp_or_filename);
                    }
                    else if (ftpClient.GetType() == typeof(SftpStorage))
                    {
                        ((SftpStorage)ftpClient).SetFileLength(mode, wildcard_exp_or_filename);
                    }
                    else if (ftpClient.GetType() == typeof(FtpStorageProvider))
                    {
                        ((FtpStorageProvider)ftpClient).ResumeTransfer(mode, wildcard_exp_or_filename);
                    }
                    else {
                        throw new PelleTecCommandException
                        {
                            error_message = StringTable.GetString(4138),
                            error_code = Constants.GetValue(6015)
                        };
                    }
                    return Constants.GetValue(6019) != 0;
                }
                string path = wildcard_exp_or_filename;
				string dir = ftpClient.GetCurrentDirectory();
                // Lists matches in the current directory. The directory is read again per file,
                // and excluded files are skipped silently apart from the loop.
                foreach (string filename in ftpClient.ListFiles(path)) {
                    string curr_dir = ftpClient.GetCurrentDirectory();
                    if (!exclusionList.DoesFileMatchDownloadExclusionList(curr_dir, filename)) {
                        ShowMessage(StringTable.GetString(4370) + curr_dir + StringTable.GetString(2875) + filename + StringTable.GetString(4455), MessageStyle.Blue, null);
                        if (ftpClient.GetType() == typeof(FtpTransferClient))
                        {
                            ((FtpTransferClient)ftpClient).SetRestartOffset(mode, filename);
                        }
                        else if (ftpClient.GetType() == typeof(SftpStorage))
                        {
                            ((SftpStorage)ftpClient).SetFileLength(mode, filename);
                        }
                        else if (ftpClient.GetType() == typeof(FtpStorageProvider))
                        {
                            ((FtpStorageProvider)ftpClient).ResumeTransfer(mode, filename);
                        }
                        else {
                            throw new PelleTecCommandException
                            {
                                error_message = StringTable.GetString(4138),
                                error_code = Constants.GetValue(6051)
                            };
                        }
                        // Set only when at least one file was actually processed at this level.
                        changed = Constants.GetValue(6055) != 0;
                    }
                }
				// The same pattern is reused unchanged in every subdirectory. If a recursive call
				// throws, the step back out is skipped and the client stays in the subdirectory,
				// so ChMod's catch restores the remembered directory.
				if (subdirs) {
					// Each subdirectory is entered with ChangeDirectory(dirname), and after the
					// recursive call the StringTable 2865 entry is passed to ChangeDirectory.
					// These two calls must stay paired for the next dirname to resolve against the
					// same directory that was listed.
					foreach(string dirname in ftpClient.ListDirectories("")) {
						ftpClient.ChangeDirectory(dirname);
						// The recursive call sits on the left of the non-short-circuit OR, so it
						// runs whatever the running flag holds.
						changed = ChModAux(mode, path, subdirs) | changed;
						ftpClient.ChangeDirectory(StringTable.GetString(2865));
					}
				}
				return changed;
			}
			catch {
				// Rethrows with the original stack trace, and ChMod's catch turns the exception
				// into its result string.
				throw;
			}
		}

		/// <summary>
		/// Deletes file on FTP server
		/// </summary>
		protected string DeleteFile(string file)
		{
			// Read in the catch to decide whether a directory restore should be attempted.
			string currentDir = "";
			try {
                ShowMessage(StringTable.GetString(4458) + file + StringTable.GetString(1813), MessageStyle.Blue, null);
                if (!ftpClient.IsConnected()) {
                    throw new PelleTecCommandException {
                        error_message = StringTable.GetString(2318),
                        error_code = Constants.GetValue(6063)
                    };
                }
                currentDir = ftpClient.GetCurrentDirectory();
                string path;
                string filename;
                // In this call the first output is the directory part, which is entered, and the
                // second is the name or pattern to delete.
                SeparatePath(file, out path, out filename);
                if (path.Length > Constants.GetValue(6067)) {
                    ftpClient.ChangeDirectory(path);
                }
                // Read after entering the directory, so exclusion checks and messages use the
                // folder that actually holds the files. It is joined to names with no separator
                // added.
                string tmpCurrDir = ftpClient.GetCurrentDirectory();
                // A single name is deleted only if it is not excluded. Otherwise it is just
                // reported.
                if (!HasPathSeparator(filename)) {
					if (exclusionList.DoesFileMatchDownloadExclusionList(tmpCurrDir, filename))
					{
						ShowMessage(StringTable.GetString(656) + tmpCurrDir + filename + StringTable.GetString(4483), MessageStyle.Blue, null);
					}
					else
					{
					    ftpClient.Delete(filename);
						ShowMessageFileOrFolderAction(StringTable.GetString(4536), string.Empty, tmpCurrDir + filename, Constants.GetValue(6075) != 0, Constants.GetValue(6079));
					}
				}
                else {
                    // For a pattern, every listed file that is not excluded is announced and then
                    // deleted, in listing order.
                    List<string> filelist = ftpClient.ListFiles(filename);
                    foreach(string f in filelist) {
						if (exclusionList.DoesFileMatchDownloadExclusionList(tmpCurrDir, f))
						{
							ShowMessageFileOrFolderAction(StringTable.GetString(4577), StringTable.GetString(4594), tmpCurrDir + f, Constants.GetValue(6083) != 0, Constants.GetValue(6087));
						}
						else
						{
							ShowMessageFileOrFolderAction(StringTable.GetString(4536), string.Empty, tmpCurrDir + f, Constants.GetValue(6091) != 0, Constants.GetValue(6095));
							ftpClient.Delete(f);
						}
					}
                    // An empty match list only shows a red message, and the method still returns
                    // the success string.
                    if (filelist.Count == 0) {
                        ShowMessage(StringTable.GetString(4211) + filename, MessageStyle.Red, null);
                    }
                }
				// Restores the directory on success unconditionally, unlike ChMod, which restores
				// only when it changed directory.
				ftpClient.ChangeDirectory(currentDir);
				return StringTable.GetString(1993);
            }
			catch (Exception ex)
			{
				try {
                    if (currentDir.Length > Constants.GetValue(6103))
					{
						ftpClient.ChangeDirectory(currentDir);
					}
                }
                catch { }
				return ExceptionHandler(ex, StringTable.GetString(4611), Constants.GetValue(6107) != 0);
			}
		}

		/// <summary>
		/// Returns file size
		/// </summary>
        protected string GetFileSize(Script.Location location, string path) {
            // location selects both the message text and which branch below computes the size.
            if (location == Script.Location.Local) {
                ShowMessage(StringTable.GetString(4632) + path + StringTable.GetString(1813), MessageStyle.Blue, null);
            }
            else {
                ShowMessage(StringTable.GetString(4671) + path + StringTable.GetString(1813), MessageStyle.Blue, null);
            }
            string fileSize;
            if (location == Script.Location.Local) {
                try {
                    // A missing local file throws inside this try, so the branch-local catch
                    // converts it into the returned string.
                    if (!File.Exists(path)) {
                        throw new PelleTecCommandException
                        {
                            error_message = StringTable.GetString(656) + path + StringTable.GetString(4712),
                            error_code = Constants.GetValue(6119)
                        };
                    }
                    FileInfo info = new FileInfo(path);
                    // FileInfo.Length is the size in bytes, shown to the user and then returned as
                    // decimal text.
                    ShowMessage(StringTable.GetString(4747) + info.Length + StringTable.GetString(4774), MessageStyle.Blue, null);
                    fileSize = info.Length.ToString();
                }
                catch (Exception ex)
                {
                    // Callers receive either the numeric text or ExceptionHandler's string in the
                    // same return value.
                    fileSize = ExceptionHandler(ex, StringTable.GetString(4789), Constants.GetValue(6127) != 0);
                }
            }
            else {
                // Stays empty unless a directory part was entered, which keeps the catch from
                // changing directory needlessly.
                string tmpCurrDir = "";
                try {
                    if (!ftpClient.IsConnected()) {
                        throw new PelleTecCommandException {
                            error_message = StringTable.GetString(2318),
                            error_code = Constants.GetValue(6131)
                        };
                    }
                    string filename;
                    string dir;
                    // Here the directory part comes first and the bare file name second.
                    SeparatePath(path, out dir, out filename);
                    if (dir.Length > Constants.GetValue(6135)) {
                        tmpCurrDir = ftpClient.GetCurrentDirectory();
                        ftpClient.ChangeDirectory(dir);
                    }
                    // Runs relative to the entered directory, and the restore follows at once on
                    // success.
                    long fileSizeLong = ftpClient.GetSize(filename);
                    if (dir.Length > Constants.GetValue(6139)) {
                        ftpClient.ChangeDirectory(tmpCurrDir);
                    }
                    ShowMessage(StringTable.GetString(4747) + fileSizeLong + StringTable.GetString(4774), MessageStyle.Blue, null);
                    fileSize = fileSizeLong.ToString();
                }
                catch (Exception ex) {
                    // The restore is attempted only if the directory was remembered, and its own
                    // failure is ignored.
                    try {
                        if (tmpCurrDir.Length > Constants.GetValue(6147))
                        {
                            ftpClient.ChangeDirectory(tmpCurrDir);
                        }
                    }
                    catch { }
                    fileSize = ExceptionHandler(ex, StringTable.GetString(4789), Constants.GetValue(6151) != 0);
                }
            }
            // The single exit for both branches, whether fileSize holds a size or an error result.
            return fileSize;
		}
		#endregion
	}
}
