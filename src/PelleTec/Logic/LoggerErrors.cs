/*
 * Holds one error code, COMMAND_PARAM_IS_MISSED, whose value is 1.
 */
namespace PelleTec.Logic
{
    public static class LoggerErrors
    {
        public const int COMMAND_PARAM_IS_MISSED = 1;
    }
}
