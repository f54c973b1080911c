// Part of the licence component's stand-in: a message with no text is filtered, so the default
// text is shown in its place.
namespace App.Archive
{
    internal static class MessageFilter
    {
        public static bool IsFiltered(string message)
        {
            return string.IsNullOrEmpty(message);
        }
    }
}
