namespace PelleTec.Logic
{
    /// <summary>
    /// Results of the context commands (ClearExclusion, SetType, ...).
    /// </summary>
    public static class ScriptController
    {
        public const string CODE_SUCCESS = "";
        public const int CODEEXCEPTION_COMMAND_NOT_SUPPORTED = 1;
        public const int CODEEXCEPTION_COMMAND_FAILED = 2;
        public const int CODEEXCEPTION_UNKNOWN_CONNECTION = 3;
        public const int CODEEXCEPTION_NOT_IMPLEMENTED = 4;
    }
}
