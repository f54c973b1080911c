/*
 * Message texts for version reporting and exclusion rules, each named after its own words; a
 * leading underscore in a name marks text that begins with a space.
 */
namespace App.Archive
{
    public static class AppStrings
    {
        public const string Error_getting_the_version_of_this_program_from_the_program_file = "Error getting the version of this program from the program file";
        /// <summary>
        /// Ends in a space, so the version number can follow it directly.
        /// </summary>
        public const string Version_is = "Version is ";
        public const string _FREE_VERSION = " FREE VERSION";
        public const string _DEVELOPMENT_VERSION_that_has_expired = " DEVELOPMENT VERSION that has expired";
        public const string We_cannot_exclude_a_file_or_subdirectory_with_a_slash_in_the_name = "We cannot exclude a file or subdirectory with a slash in the name";
        public const string We_cannot_exclude_a_path_with_a_backslash = "We cannot exclude a path with a backslash";
    }
}
