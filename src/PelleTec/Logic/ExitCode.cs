/*
 * Holds a single exit status, FATAL_ERROR, whose value is 1.
 */
namespace PelleTec.Logic
{
    public static class ExitCode
    {
        public const int FATAL_ERROR = 1;
    }
}
