namespace PelleTec.Logic
{
    /// <summary>
    /// Argument words of a transfer as the script file writes it.
    /// </summary>
    public static class FtpScriptArguments
    {
        public const string TO = " TO ";
        public const string NONE = "";
    }
}
