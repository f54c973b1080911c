/*
 * Mixes types: NOT_CONNECTED is an int code, while the other results are strings. Each exclusion
 * text names the list the file matched, download or upload.
 */
namespace PelleTec.Logic
{
    /// <summary>
    /// Results of GetFile2, PutFile2 and LegacyAddExclusion.
    /// </summary>
    public static class ReturnCode
    {
        public const string SUCCESS = "";
        public const int NOT_CONNECTED = 1;
        public const string FILENAME_MATCHES_DOWNLOAD_EXCLUSION = "file name matches the download exclusion list";
        public const string FILENAME_MATCHES_UPLOAD_EXCLUSION = "file name matches the upload exclusion list";
    }
}
