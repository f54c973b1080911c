namespace PelleTec.Logic
{
    /// <summary>
    /// Codes of the timing, text and connection commands.
    /// </summary>
    public enum ErrorCodes
    {
        c_SUCCESS = 0,
        c_UNKNOWN_ERROR = 1,
        c_CONVERT_FAIL = -1,
        c_CONNECT_ERROR = 2
    }
}
