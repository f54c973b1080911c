namespace PelleTec.Logic
{
    /// <summary>
    /// Codes of the other commands. c_CONVERT_FAIL is -1, a value Sleep refuses anyway.
    /// </summary>
    public enum ErrorCodes
    {
        c_SUCCESS = 0,
        c_UNKNOWN_ERROR = 1,
        c_CONVERT_FAIL = -1,
        c_CONNECT_ERROR = 2
    }
}
