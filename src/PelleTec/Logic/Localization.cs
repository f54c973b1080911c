/*
 * Fixed texts with no format placeholders; FileDownloadError and FileUploadError are short labels
 * naming the failed operation, not full sentences.
 */
namespace PelleTec.Logic
{
    /// <summary>
    /// Messages of GetFile2, PutFile2 and LegacyAddExclusion.
    /// </summary>
    public static class Localization
    {
        public const string PleaseConnectAndTryAgain = "Not connected to a server. Please connect and try again";
        public const string Ignored = "IGNORED";
        public const string FileDownloadError = "File download";
        public const string FileUploadError = "File upload";
        public const string PleaseUseRecognizableScriptCommand = "Please use a recognizable script command";
    }
}
