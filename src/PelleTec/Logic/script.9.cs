/*
 * Synchronises the process's current local directory with the FTP client's current remote
 * directory in either direction, using last-write times to decide which files to transfer.
 * UploadDirectory and DownloadDirectory each list both sides, filter names by the pattern and the
 * exclusion list, and transfer files that are missing on the target. Files present on both sides
 * go through CompareTimestamps, which uses a caller-supplied offset between server and local time.
 * When recursive, they enter each subdirectory by changing both the local working directory and
 * the FTP directory, recurse, and then step both back with "..", so the two current directories
 * must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Rebex.Net;
using Rebex.IO;
using MailBee;
using MailBee.Mime;
using MailBee.SmtpMail;
using PelleTec.Logic;
using PelleTec.Logic.Exceptions;
using PelleTec.Logic.Data;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        

        /// <summary>
        /// Uploads files matching the filename pattern from the current local directory into the
        /// current FTP directory, then optionally descends into subfolders. At the top-level call
        /// it first runs DownloadFiles and, when recursive, DownloadDirectories, before listing
        /// anything.
        /// </summary>
        private void UploadDirectory(bool recursive, string filename, bool highestLevel, TimeSpan serverDstOffset) //Rekurzívny upload
        {
            try
            {
                if (highestLevel) //Ak je metóda volaná prvý-krát
                {
                    DownloadFiles(filename);
                }
                if (highestLevel & recursive)
                {
                    DownloadDirectories();
                }

                List<string> remoteList = ftpClient.ListFiles(""); //Získa zoznam súborov na serveri
                List<string> localList = new List<string>();
                // The filename argument serves as the Directory.GetFiles search pattern, so only
                // this folder's own files are collected. Full paths are cut to bare names so they
                // can be matched against the remote listing.
                string[] array = Directory.GetFiles(Directory.GetCurrentDirectory(), filename, SearchOption.TopDirectoryOnly);
                for (int i = 0; i < array.Length; i++) //Získanie mien lokálnych súborov
                {
                    FileInfo f = new FileInfo(array[i]);
                    localList.Add(f.Name);
                }
                
                string path = Directory.GetCurrentDirectory() + "\\";
                foreach (string prvok in localList)
                {
                    // The filter carries the local name and supplies the predicate used to look
                    // that name up in the remote list.
                    FileNameFilter filter = new FileNameFilter();
                    filter.filename = prvok;
                    //Kontrola exlusion listu
                    if (exclusionList.DoesFileMatchUploadExclusionList(path, prvok))
                    {
                        ShowMessageFileOrFolderAction("UPLOAD", "Skip exl/flt: ", path + prvok, true, 0);
                        continue;
                    }
                    //Kontrola filtra
                    if (!IsPatternMatch(prvok, filename, false))
                    {
                        ShowMessageFileOrFolderAction("UPLOAD", "Skip uploaded/flt: ", path + prvok, true, 1);
                        continue;
                    }
                    // The relative name resolves against the current directory, which the
                    // recursion keeps on the matching local folder. The offset is added before the
                    // time is passed to Upload.
                    DateTime localLastModification = File.GetLastWriteTime(prvok) + serverDstOffset;
                    if (!remoteList.Exists(filter.EqualsFileNameCaseless))
                    {
                        ShowMessageFileOrFolderAction("UPLOAD", "[U] ", path + prvok, true, 0);
                        ftpClient.Upload(prvok, null, localLastModification);
                    }
                    else
                    {
                        string rem = remoteList.FirstOrDefault(filter.EqualsFileNameCaseless);
                        DateTime? remoteLastModification;
                        // Only a true result (local newer) re-uploads. Null, meaning within
                        // tolerance, and false, meaning remote newer, both skip. Example: local
                        // 10:05:00 and adjusted remote 10:00:00 give a difference of minus 300 s,
                        // which returns true, so the file is uploaded.
                        bool? outOfTime = CompareTimestamps(rem, prvok, serverDstOffset, out remoteLastModification);
                        if (outOfTime != null && (bool)outOfTime)
                        {
                            ShowMessageFileOrFolderAction("UPLOAD", "[U] ", path + prvok, true, 0);
                            ftpClient.Upload(prvok, null, localLastModification);
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction("UPLOAD", "Skip [R:L]", path + prvok, true, 0);
                        }
                    }
                }

                if (recursive)
                {
                    string[] tmpArray = Directory.GetDirectories(Directory.GetCurrentDirectory()).ToList().ToArray();
                    foreach (string prvok in tmpArray)
                    {
                        string dirName = new DirectoryInfo(prvok).Name;
                        if (exclusionList.DoesDirectoryMatchUploadExclusionList(path, dirName))
                        {
                            ShowMessageFileOrFolderAction("UPLOAD", "Skip exl/flt: ", path + dirName + "\\", false, 0);
                            continue;
                        }
                        ShowMessageFileOrFolderAction("UPLOAD", "", path + dirName + "\\", false, 0);

                        // The remote folder is created when it is missing so that the
                        // ChangeDirectory below has a target.
                        if (!ftpClient.DirectoryExists(dirName))
                        {
                            ftpClient.CreateDirectory(dirName);
                        }

                        // Both sides move into the same child before recursing, and both move back
                        // with ".." afterwards, so that sibling folders are processed from the
                        // parent on both sides.
                        Directory.SetCurrentDirectory(dirName);
                        ftpClient.ChangeDirectory(dirName);

                        UploadDirectory(recursive, filename, highestLevel, serverDstOffset);

                        Directory.SetCurrentDirectory("..");
                        ftpClient.ChangeDirectory("..");
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Mirror of UploadDirectory. It iterates the remote listing instead of local files and, at
        /// the top-level call, first runs UploadFiles and, when recursive, UploadDirectories.
        /// </summary>
        private void DownloadDirectory(bool recursive, string filename, bool highestLevel, TimeSpan localDstOffset)
        {
            try
            {
                if (highestLevel)
                {
                    UploadFiles(filename);
                }
                if (highestLevel & recursive)
                {
                    UploadDirectories();
                }

                List<string> remoteList = ftpClient.ListFiles("");
                List<string> localList = new List<string>();

                string[] array = Directory.GetFiles(Directory.GetCurrentDirectory(), filename, SearchOption.TopDirectoryOnly);
                for (int i = 0; i < array.Length; i++)
                {
                    FileInfo f = new FileInfo(array[i]);
                    localList.Add(f.Name);
                }
                string path = ftpClient.GetCurrentDirectory();
                foreach (string prvok in remoteList)
                {
                    DownloadFileItem item = new DownloadFileItem();
                    item.filename = prvok;
                    // Pattern and exclusion checks skip a file with no message, unlike the upload
                    // path, which reports each skip.
                    if (!IsPatternMatch(prvok, filename, false))
                    {
                        continue;
                    }
                    if (exclusionList.DoesFileMatchDownloadExclusionList(ftpClient.GetCurrentDirectory(), prvok))
                    {
                        continue;
                    }

                    if (!localList.Exists(item.MatchesFileName))
                    {
                        ShowMessageFileOrFolderAction("DOWNLOAD", "[+] ", path + prvok, true, 0);
                        // For a file with no local copy, the remote modified time is shifted back
                        // by the offset and handed to Download. It is null if the server cannot
                        // report the time.
                        DateTime? remoteLastModification = GetAdjustedRemoteTime(prvok, localDstOffset);
                        ftpClient.Download(prvok, null, remoteLastModification);
                    }
                    else
                    {
                        DateTime? locLastMod;
                        // The same name is used on both sides. Only false (remote newer by at
                        // least a minute) downloads, and locLastMod then holds the remote time
                        // minus the offset.
                        bool? outOfTime = CompareTimestamps(prvok, prvok, localDstOffset, out locLastMod);
                        if (outOfTime != null && !(bool)outOfTime)
                        {
                            ShowMessageFileOrFolderAction("DOWNLOAD", "[+] ", path + prvok, true, 0);
                            ftpClient.Download(prvok, null, locLastMod);
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction("DOWNLOAD", "Skip [R:L]", path + prvok, true, 0);
                        }
                    }
                }
                if (recursive)
                {
                    // Remote subdirectories drive the recursion here, and missing local folders
                    // are created so that SetCurrentDirectory succeeds.
                    foreach (string prvok in ftpClient.ListDirectories(""))
                    {
                        if (exclusionList.DoesDirectoryMatchDownloadExclusionList(path, prvok))
                        {
                            ShowMessageFileOrFolderAction("DOWNLOAD", "Skip exl/flt/file: ", path + prvok + "\\", false, 0);
                            continue;
                        }
                        ShowMessageFileOrFolderAction("DOWNLOAD", "", path + prvok + "\\", false, 0);

                        if (!System.IO.Directory.Exists(prvok))
                        {
                            DirectoryInfo di = System.IO.Directory.CreateDirectory(prvok); //Ak neexistuje lokálny adresár, vytvorí sa
                        }

                        Directory.SetCurrentDirectory(prvok);
                        ftpClient.ChangeDirectory(prvok);

                        DownloadDirectory(recursive, filename, highestLevel, localDstOffset);

                        Directory.SetCurrentDirectory("..");
                        ftpClient.ChangeDirectory("..");
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the server's modified time minus the offset. Any exception from the query yields
        /// null instead of propagating.
        /// </summary>
        private DateTime? GetAdjustedRemoteTime(string remoteFileName, TimeSpan offset)
        {
            try
            {
                DateTime remoteTime = ftpClient.GetModifiedTime(remoteFileName);
                return remoteTime - offset;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Compares the remote time, shifted into local time by subtracting the offset, against the
        /// local last-write time. It returns true when the local file is newer, false when the
        /// remote file is newer by at least one minute, and null when no transfer is needed. The
        /// shifted remote time is also returned through the out parameter.
        /// </summary>
        private bool? CompareTimestamps(string remoteFileName, string localFileName, TimeSpan serverDstOffset, out DateTime? remoteLwtInLocalTime)
        {
            DateTime remoteLWT = ftpClient.GetModifiedTime(remoteFileName);
            FileInfo file = new FileInfo(localFileName);
            DateTime localLWT = file.LastWriteTime;

            remoteLwtInLocalTime = remoteLWT - serverDstOffset;

            // A positive difference means the remote file is later. Example: remote 12:00:30 with
            // a zero offset and local 12:00:00 give 30 s, which falls in no transfer window and
            // ends in the final else as null.
            TimeSpan difference = remoteLwtInLocalTime.Value - localLWT;

            // The timestamp and difference trace is only printed at the Debug or Full output
            // levels.
            if (outputDetail == OutputDetailType.Debug || 
               outputDetail == OutputDetailType.Full)
            {
                string temp = "{0}.{1}.{2} {3}:{4}:{5}";

                ShowMessage("Uploading - local time: " + string.Format(temp, remoteLWT.Year, remoteLWT.Month, remoteLWT.Day, remoteLWT.Hour, remoteLWT.Minute, remoteLWT.Second), MessageStyle.Blue, null);
                ShowMessage("Uploading - last modified: " + string.Format(temp, remoteLwtInLocalTime.Value.Year, remoteLwtInLocalTime.Value.Month, remoteLwtInLocalTime.Value.Day,
                    remoteLwtInLocalTime.Value.Hour, remoteLwtInLocalTime.Value.Minute, remoteLwtInLocalTime.Value.Second), MessageStyle.Blue, null);
                ShowMessage("Uploading - local file last modified: " + string.Format(temp, localLWT.Year, localLWT.Month, localLWT.Day, localLWT.Hour, localLWT.Minute, localLWT.Second), MessageStyle.Blue, null);
                ShowMessage("Diff seconds remote-local: " + difference.TotalSeconds.ToString() + " s.", MessageStyle.Blue, null);
            }

            // Differences strictly between 0 and 5 seconds are treated as the same file.
            if (difference < new TimeSpan(0, 0, 5) && difference > new TimeSpan(0, 0, 0))
            {
                return null; //no transfer needed
            }
            else if (difference >= new TimeSpan(0, 59, 55) && difference < new TimeSpan(1, 0, 5))
            {
                return null; //no transfer needed
            }
            else if (difference >= new TimeSpan(0, 1, 0))
            {
                return false; //remote file is newer
            }
            else if (difference < new TimeSpan(0, 0, 0))
            {
                // Any negative difference, even one second, marks the local file as newer. There
                // is no tolerance on this side.
                return true; //local file is newer
            }
            else
            {
                // Reached for a difference of exactly zero, or one from 5 s up to just under one
                // minute.
                return null;
            }
        }
    }
}
