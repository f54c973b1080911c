/*
 * Runs the script's get and put transfer commands over ftpClient. GetFile and PutFile check the
 * argument and the connection, split it with SeparatePath, move one working directory to the given
 * path, then hand the item to DownloadEntries or UploadEntries. These handle the current folder,
 * skip entries matched by exclusionList and report each action. When subdirs is set, they descend
 * into each child folder, changing the local and remote working directories together before and
 * after each recursive call. A running file count is passed through the recursion, and the callers
 * restore the directories they recorded before returning a StringTable item or ExceptionHandler's
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Archive;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Downloads the named file or pattern into the local current directory and returns a
        /// StringTable item on success, or ExceptionHandler's result on any failure.
        /// </summary>
        protected string GetFile(string file, bool subdirs)
        {

            string wd_orig = "";
            // Computed before the try block so the catch can reset the local working directory
            // even when an early check throws.
            string exec_dir = Directory.GetCurrentDirectory() + StringTable.get_item(1990);
            try
            {
                if (!subdirs) ShowMessage(StringTable.get_item(6065) + file + StringTable.get_item(1813), (MessageStyle)Constants.get_item(6511), null);
                else ShowMessage(StringTable.get_item(6065) + file + StringTable.get_item(3892), (MessageStyle)Constants.get_item(6515), null);

                // A blank or whitespace-only argument is rejected before the connection check. The
                // thrown PelleTecCommandException lands in this method's own catch.
                if (file.Trim().Length == 0)
                {
                    throw new PelleTecCommandException { error_message = StringTable.get_item(6084), error_code = Constants.get_item(6519) };
                }

                if (!ftpClient.IsConnected())
                {
                    throw new PelleTecCommandException { error_message = StringTable.get_item(2318), error_code = Constants.get_item(6523) };
                }

                // Outside binaryMode the command only shows messages, one of them naming the local
                // current directory, and the transfer still goes ahead.
                if (!binaryMode)
                {
                    ShowMessage(StringTable.get_item(6155), (MessageStyle)Constants.get_item(6527), null);
                    ShowMessage(StringTable.get_item(6309) + Directory.GetCurrentDirectory() + StringTable.get_item(6322), (MessageStyle)Constants.get_item(6531), null);
                }

                string get_path;                    //here we'll have the specified path
                string get_item;                    //here we'll have the specified file
                SeparatePath(file, out get_path, out get_item);

                // The remote directory is recorded only when it may be changed, by a path or by
                // recursion. It is restored near the end under the same kind of test. Otherwise
                // wd_orig stays empty, and the length check in the catch skips the remote restore.
                if (subdirs || get_path.Length > Constants.get_item(6535))
                {
                    wd_orig = ftpClient.GetCurrentDirectory(); //for later switching back
                }
                exec_dir = Directory.GetCurrentDirectory() + StringTable.get_item(1990);

                // Only the remote side moves to get_path, so downloaded files land in the local
                // directory the command started in.
                if (get_path.Length > Constants.get_item(6539)) ftpClient.ChangeDirectory(get_path);

                // A path with no item may reset subdirs from a configured constant, and the item
                // then falls back to a default StringTable entry.
                if (get_item.Trim().Length == 0)
                {
                    if (get_path.Trim().Length > Constants.get_item(6543))
                    {
                        subdirs = Constants.get_item(6547) != 0;
                    }
                }

                if (get_item.Trim().Length == 0)
                    get_item = StringTable.get_item(6379);

                // DownloadEntries returns the count it reached. A zero count for an item that
                // HasPathSeparator accepts shows one message for either default item and another
                // message that names any other item.
                if (DownloadEntries(get_item, subdirs, Constants.get_item(6551)) == 0) //if no file has been downloaded
                {
                    if (HasPathSeparator(get_item))
                    {
                        if (get_item.Equals(StringTable.get_item(6379)) || get_item.Equals(StringTable.get_item(6386)))
                        {
                            ShowMessage(StringTable.get_item(6389), (MessageStyle)Constants.get_item(6555), null);
                        }
                        else
                        {
                            ShowMessage(StringTable.get_item(6480) + get_item, (MessageStyle)Constants.get_item(6559), null);
                        }
                    }
                }

                if (subdirs || get_path.Length > Constants.get_item(6563))
                {
                    ftpClient.ChangeDirectory(wd_orig);
                }

                // The recursion in DownloadEntries moves the local working directory, so it is set
                // back before returning.
                Directory.SetCurrentDirectory(exec_dir);
                return StringTable.get_item(1993);
            }
            catch (Exception e)
            {
                // Restore failures are swallowed so that ExceptionHandler still receives the
                // original exception e rather than a later one.
                try
                {
                    Directory.SetCurrentDirectory(exec_dir);
                    if (wd_orig.Length > Constants.get_item(6567)) ftpClient.ChangeDirectory(wd_orig);
                } catch { }
                return ExceptionHandler(e, StringTable.get_item(6525), Constants.get_item(6571) != 0);
            }
        }

        /// <summary>
        /// Downloads matching entries from the current remote folder into the current local folder
        /// and adds to total_files, the count passed in. Exceptions go back to the caller
        /// unchanged, and the caller restores the directories.
        /// </summary>
        private int DownloadEntries(string item, bool subdirs, int total_files)
        {
            try
            {
                string cur_dir = ftpClient.GetCurrentDirectory();
                // A single plain name with no recursion skips listing and is counted only when it
                // is actually downloaded.
                if (!subdirs && !HasPathSeparator(item))
                {
                    if (!exclusionList.DoesFileMatchDownloadExclusionList(cur_dir, item))
                    {
                        ShowMessageFileOrFolderAction(StringTable.get_item(6593), StringTable.get_item(1725), cur_dir + item, Constants.get_item(6583) != 0, Constants.get_item(6587));

                        // When the server cannot report a modification time, last_mod stays null
                        // and the download still runs.
                        DateTime? last_mod = null;
                        try
                        {
                            last_mod = ftpClient.GetModifiedTime(item);

                        } catch { }

                        ftpClient.Download(item, null, last_mod);

                        total_files += Constants.get_item(6591);

                    }
                    else
                    {
                        ShowMessageFileOrFolderAction(StringTable.get_item(4577), StringTable.get_item(6540), cur_dir + item, Constants.get_item(6575) != 0, Constants.get_item(6579));
                    }
                    return total_files;
                }

                List<string> files;
                // Items that HasPathSeparator accepts are expanded through a remote ListFiles
                // call. Any other item is treated as the only name.
                if (HasPathSeparator(item))
                {
                    files = ftpClient.ListFiles(item);
                }
                else
                {
                    files = new List<string>();
                    files.Add(item);
                }
                foreach (string get_file in files)
                {
                    // In this branch each listed name is counted before the exclusion check, so
                    // skipped names add to the total too.
                    total_files += Constants.get_item(6595);

                    if (!exclusionList.DoesFileMatchDownloadExclusionList(cur_dir, get_file))
                    {
                        ShowMessageFileOrFolderAction(StringTable.get_item(6593), StringTable.get_item(1725), cur_dir + get_file, Constants.get_item(6599) != 0, Constants.get_item(6603));
                        DateTime? last_mod = null;
                        try
                        {
                            last_mod = ftpClient.GetModifiedTime(get_file);

                        } catch { }

                        ftpClient.Download(get_file, null, last_mod);
                    }
                    else
                    {
                        ShowMessageFileOrFolderAction(StringTable.get_item(4577), StringTable.get_item(6540), cur_dir + get_file, Constants.get_item(6607) != 0, Constants.get_item(6611));
                    }
                }
                if (subdirs)
                {
                    // Lists the child folders of the current remote directory.
                    List<string> get_directories = ftpClient.ListDirectories("");
                    foreach (string get_directory in get_directories)
                    {
                        string get_directory_name = new DirectoryInfo(get_directory).Name;
                        // A remote folder name is used as a local path only when it resolves to a
                        // direct child of the local current directory. Names failing this check,
                        // or matching the exclusion list, get the skip message.
                        if (IsDirectLocalSubdirectory(get_directory) && !exclusionList.DoesDirectoryMatchDownloadExclusionList(cur_dir, get_directory))
                        {
                            ShowMessageFileOrFolderAction(StringTable.get_item(6593), StringTable.get_item(1725), cur_dir + get_directory_name + StringTable.get_item(2875), Constants.get_item(6615) != 0, Constants.get_item(6619));
                            // Creates the local counterpart folder first, so the
                            // SetCurrentDirectory call that follows can succeed.
                            if (!Directory.Exists(get_directory))
                            {
                                DirectoryInfo dirInfo = Directory.CreateDirectory(get_directory);
                            }
                            // Both sides must enter the same-named folder, because the nested call
                            // reads the remote listing and writes files into the local current
                            // directory.
                            Directory.SetCurrentDirectory(get_directory);
                            ftpClient.ChangeDirectory(get_directory);

                            // The nested call gets the running total and returns it with its own
                            // files added.
                            total_files = DownloadEntries(item, subdirs, total_files);
                            // The same StringTable item is applied to both the local and remote
                            // directories, so they stay paired for the next folder in the loop.
                            Directory.SetCurrentDirectory(StringTable.get_item(2865));
                            ftpClient.ChangeDirectory(StringTable.get_item(2865));
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction(StringTable.get_item(4577), StringTable.get_item(6540), cur_dir + get_directory + StringTable.get_item(2875), Constants.get_item(6623) != 0, Constants.get_item(6627));
                        }
                    }
                }


                return total_files;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true only when name, combined with the local current directory, resolves to an
        /// immediate child of it. Example: with current directory /data, "logs" gives /data/logs,
        /// whose parent "/data/" equals baseDir, so the result is true. "a/b" has parent /data/a/,
        /// and "../x" resolves to /x, so both give false. An empty name resolves to /data itself
        /// and also gives false.
        /// </summary>
        private static bool IsDirectLocalSubdirectory(string name)
        {
            try
            {
                char[] seps = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                // baseDir is normalized to end in exactly one separator, so it can be compared
                // with the parent path built the same way.
                string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory()).TrimEnd(seps) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(Path.Combine(baseDir, name)).TrimEnd(seps);
                string parent = Path.GetDirectoryName(full);
                if (parent == null) return false;
                parent = parent.TrimEnd(seps) + Path.DirectorySeparatorChar;
                // The comparison ignores case. Invalid path characters throw inside the try, and
                // the catch turns them into false.
                return full.Length >= baseDir.Length && string.Equals(parent, baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads the named local file or pattern to the current remote directory and returns a
        /// StringTable item, or ExceptionHandler's result when something fails.
        /// </summary>
        protected string PutFile(string file, bool subdirs)
        {
            // Captured before the try block so both the success path and the catch can return the
            // process to this local directory.
            string wd_orig = Directory.GetCurrentDirectory() + StringTable.get_item(1990); // save original directory
            string put_folder = "";
            try
            {
                if (!subdirs) ShowMessage(StringTable.get_item(6616) + file + StringTable.get_item(1813), (MessageStyle)Constants.get_item(6631), null);
                else ShowMessage(StringTable.get_item(6616) + file + StringTable.get_item(3892), (MessageStyle)Constants.get_item(6635), null);

                if (file.Trim().Length == 0)
                {
                    throw new PelleTecCommandException { error_message = StringTable.get_item(6084), error_code = Constants.get_item(6639) };
                }

                if (!ftpClient.IsConnected())
                {
                    throw new PelleTecCommandException { error_message = StringTable.get_item(2318), error_code = Constants.get_item(6643) };
                }

                string put_path;   // specified path
                string put_item;   // specified file
                SeparatePath(file, out put_path, out put_item);
                if (put_item.Trim().Length == 0)
                {
                    if (put_path.Trim().Length > Constants.get_item(6647))
                    {
                        subdirs = Constants.get_item(6651) != 0;
                    }
                }
                if (put_item.Trim().Length == 0) put_item = StringTable.get_item(6379);
                if (subdirs || put_path.Length > Constants.get_item(6655))
                {
                    put_folder = ftpClient.GetCurrentDirectory(); //get current directory so we can revert back to it
                }
                // Only the local side moves to put_path, so uploads go into the remote directory
                // the command started in.
                if (put_path.Length > Constants.get_item(6659)) Directory.SetCurrentDirectory(put_path);
                int put_count = Constants.get_item(6663);
                // put_count starts from a configured constant and comes back as that value plus
                // the files UploadEntries counted.
                put_count = UploadEntries(put_item, subdirs, put_count);
                if (put_count == 0 && HasPathSeparator(put_item))
                {
                    if (put_item.Equals(StringTable.get_item(6379)) || put_item.Equals(StringTable.get_item(6386)))
                    {
                        ShowMessage(StringTable.get_item(6635), (MessageStyle)Constants.get_item(6667), null);
                    }
                    else
                    {
                        ShowMessage(StringTable.get_item(6736) + put_item, (MessageStyle)Constants.get_item(6671), null);
                    }
                }
                if (subdirs || put_path.Length > Constants.get_item(6675))
                {
                    // Restores the remote directory that UploadEntries recursion changed, under
                    // the same kind of test as the capture above.
                    ftpClient.ChangeDirectory(put_folder);
                }
                Directory.SetCurrentDirectory(wd_orig); // return to original directory
                return StringTable.get_item(1993);
            }
            catch (Exception e)
            {
                try
                {
                    Directory.SetCurrentDirectory(wd_orig); // return to original directory
                    if (put_folder.Length > Constants.get_item(6679)) ftpClient.ChangeDirectory(put_folder);
                }
                catch { }
                return ExceptionHandler(e, StringTable.get_item(6779), Constants.get_item(6683) != 0);
            }
        }

        /// <summary>
        /// Uploads the matching local files in the current local folder to the current remote
        /// folder and adds to total_files, the count passed in. When subdirs is set, it mirrors
        /// each local child folder on the server and recurses into it.
        /// </summary>
        private int UploadEntries(string item, bool subdirs, int total_files)
        {
            try
            {
                List<string> uploadFiles;
                string currentDir;
                if (HasPathSeparator(item))
                {
                    // Directory.GetFiles returns paths, so each one is reduced to its bare file
                    // name. Upload is then called with a name relative to the current folders.
                    string[] filenames = Directory.GetFiles(StringTable.get_item(1), item, (SearchOption)Constants.get_item(6687));
                    uploadFiles = new List<string>();
                    for (int i = Constants.get_item(6691); i < filenames.Length; i += Constants.get_item(6695))
                    {
                        FileInfo fi = new FileInfo(filenames[i]);
                        uploadFiles.Add(fi.Name);
                    }
                }
                else
                {
                    uploadFiles = new List<string>();
                    uploadFiles.Add(item);
                }
                currentDir = Directory.GetCurrentDirectory();
                // A StringTable item is appended when the last character differs from a configured
                // one. The result, plus a file name, is the path given to File.GetLastWriteTime
                // and the action messages.
                if (currentDir.Last() != Constants.get_item(6699)) currentDir += StringTable.get_item(1990);
                foreach (string upload_file in uploadFiles)
                {
                    total_files += Constants.get_item(6703);
                    if (!exclusionList.DoesFileMatchUploadExclusionList(currentDir, upload_file))
                    {
                        ShowMessageFileOrFolderAction(StringTable.get_item(6794), StringTable.get_item(1835), currentDir + upload_file, Constants.get_item(6707) != 0, Constants.get_item(6711));

                        // The local last-write time is passed to Upload together with the file
                        // name.
                        DateTime lastWrite = File.GetLastWriteTime(currentDir + upload_file);
                        ftpClient.Upload(upload_file, null, lastWrite);
                    }
                    else
                    {
                        ShowMessageFileOrFolderAction(StringTable.get_item(4577), StringTable.get_item(6813), currentDir + upload_file, Constants.get_item(6715) != 0, Constants.get_item(6719));
                    }
                }
                if (subdirs)
                {
                    // Child folders come from the local listing, and a remote folder of the same
                    // name is created when DirectoryExists reports none.
                    foreach (string upload_directory_path in Directory.GetDirectories(StringTable.get_item(1)).ToList())
                    {
                        string upload_directory = new DirectoryInfo(upload_directory_path).Name;

                        if (!exclusionList.DoesDirectoryMatchUploadExclusionList(currentDir, upload_directory))
                        {
                            ShowMessageFileOrFolderAction(StringTable.get_item(6794), StringTable.get_item(1835), currentDir + upload_directory + StringTable.get_item(1990), Constants.get_item(6723) != 0, Constants.get_item(6727));
                            if (!ftpClient.DirectoryExists(upload_directory))
                            {
                                ftpClient.CreateDirectory(upload_directory);
                            }
                            Directory.SetCurrentDirectory(upload_directory);
                            ftpClient.ChangeDirectory(upload_directory);
                            // Each nested call receives the running total and returns it with its
                            // own files added.
                            total_files = UploadEntries(item, subdirs, total_files);
                            Directory.SetCurrentDirectory(StringTable.get_item(2865));
                            ftpClient.ChangeDirectory(StringTable.get_item(2865));
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction(StringTable.get_item(4577), StringTable.get_item(6813), currentDir + upload_directory, Constants.get_item(6731) != 0, Constants.get_item(6735));
                        }
                    }
                }
                return total_files;
            }
            catch
            {
                throw;
            }
        }
    }
}
