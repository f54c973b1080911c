namespace PelleTec.Logic
{
    /// <summary>
    /// Command words of a transfer as the script file writes it.
    /// </summary>
    public static class FtpScriptCommandList
    {
        public const string GET = "GET ";
        public const string PUT = "PUT ";
    }
}
