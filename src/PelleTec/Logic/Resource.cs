/*
 * Text pieces of the Sync command's status and error messages, meant to be joined together. Many
 * of them start or end with a space, so neighbouring pieces read as separate words.
 */
namespace PelleTec.Logic
{
    /// <summary>
    /// Messages of the Sync command. COMMAND_METHOD marks where the sync method is put.
    /// </summary>
    public static class Resource
    {
        public const string EMPTY = "";
        public const string COMMAND_METHOD = "%METHOD%";
        /// <summary>
        /// The four method words fill COMMAND_METHOD; replacing %METHOD% in
        /// SYNC_WITH_SUBDIRECTORIES with REMOTE_UPLOAD_MOVE gives "Sync (upload and delete) ".
        /// </summary>
        public const string REMOTE_DOWNLOAD = "download";
        public const string REMOTE_DOWNLOAD_MOVE = "download and delete";
        public const string REMOTE_UPLOAD = "upload";
        public const string REMOTE_UPLOAD_MOVE = "upload and delete";
        public const string SYNC_WITH_SUBDIRECTORIES = "Sync (%METHOD%) ";
        public const string TO = " to ";
        /// <summary>
        /// The two wildcard texts end in "files matching " and need the mask after them; the two
        /// all-files texts end in "..." and need nothing more.
        /// </summary>
        public const string SYNC_WITH_SUBDIRECTORIES_WITH_WILDCARD = " with subdirectories, files matching ";
        public const string SYNC_WITHOUT_SUBDIRECTORIES_WITH_WILDCARD = " without subdirectories, files matching ";
        public const string SYNC_WITH_SUBDIRECTORIES_AND_ALL_FILES = " with subdirectories, all files...";
        public const string SYNC_WITHOUT_SUBDIRECTORIES_AND_ALL_FILES = " without subdirectories, all files...";
        public const string DOTTED_AND_UNDERLINED = "...";
        public const string ERROR_NOT_CONNECTED = "Not connected to a server";
        public const string ERROR_LOCAL_DIR_NOT_FOUND = "Local directory not found: ";
        public const string ERROR_REMOTE_DIR_NOT_FOUND = "Remote directory not found: ";
        public const string ERROR_AT_LINE_X_0 = "";
        public const string ERROR_SYNC = "Sync";
        public const string ERROR_CLEANING_TEMP_FILE_NOT_FATAL = "Could not delete the temporary file (not fatal): ";
        public const string STATUS_COLLECTING_INFO = "Collecting information...";
        /// <summary>
        /// The clock difference goes between this text and STATUS_TIME_DIFFERENCE_END, so a value
        /// of 3 reads "...local clock: 3 s".
        /// </summary>
        public const string STATUS_TIME_DIFFERENCE = "Time difference between server and local clock: ";
        public const string STATUS_TIME_DIFFERENCE_END = " s";
        public const string STATUS_TEMP_FILE_NAME = "Temporary file: ";
        public const string STATUS_TEMP_FILE_DIR = "Temporary file folder: ";
        public const string STATUS_TEMP_FILE_NAME_ONLY = "Temporary file name: ";
        public const string STATUS_TEMP_FILE_WRITES_LIKE = "This file measures the clock difference between the server and this computer.";
        public const string STATUS_TEMP_FILE_SERVER_MOD_TIME = "Server modification time: ";
        public const string STATUS_TEMP_FILE_CURRENT_LOCAL_TIME = "Current local time: ";
        /// <summary>
        /// Read in order, with a folder after SYNC_UPLOADING, another after SYNC_TO and
        /// SYNC_MESSAGE_END last, these give "Uploading: updating remote folder X from Y."; SYNC_TO
        /// holds " from ".
        /// </summary>
        public const string SYNC_UPLOADING = "Uploading: updating remote folder ";
        public const string SYNC_DOWNLOADING = "Downloading: updating local folder ";
        public const string SYNC_TO = " from ";
        public const string SYNC_MESSAGE_END = ".";
        public const string SYNC_WITHOUT_SUBDIRS = " Subdirectories are skipped.";
        public const string SYNC_DOWNLOAD_WITHOUT_SUBDIRS = " Remote subdirectories are skipped.";
        /// <summary>
        /// Each of these starts with a space, so it can follow the sentence closed by
        /// SYNC_MESSAGE_END.
        /// </summary>
        public const string SYNC_UPLOAD_MOVE_FILES = " Remote files that are not in the local folder are deleted.";
        public const string SYNC_DOWNLOAD_MOVE_FILES = " Local files that are not in the remote folder are deleted.";
    }
}
