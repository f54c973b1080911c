/*
 * Declares an attribute that takes one string and keeps nothing.
 */
namespace App.Archive {
    using System;

    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
