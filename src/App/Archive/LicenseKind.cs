/*
 * Kinds of licence; Default is the only member, with value 0.
 */
namespace App.Archive
{
    internal enum LicenseKind
    {
        Default
    }
}
