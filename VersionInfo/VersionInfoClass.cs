/*
 * Turns a dotted four-part version string into integer major, minor, build and revision values,
 * which the static constructor parses once. It also holds constant strings for the assembly
 * attributes.
 */
using System;

namespace VersionInfo
{
    static partial class VersionInfoClass
    {
        public static int MAJOR { get { return _MAJOR; } }
        public static int MINOR { get { return _MINOR; } }
        public static int BUILD { get { return _BUILD; } }
        public static int REVISION { get { return _REVISION; } }

        /// <summary>
        /// These hold zero for any part the version string lacks, because the constructor skips
        /// that assignment.
        /// </summary>
        public static int _MAJOR;
        public static int _MINOR;
        public static int _BUILD;
        public static int _REVISION;


        /// <summary>
        /// Only this string feeds the numeric properties, so keep it equal to the two strings
        /// below.
        /// </summary>
        const string BuildVersion = "1.0.0.17";
        public const string AssemblyVersionString = "1.0.0.17";
        public const string FileVersionString = "1.0.0.17";
        public const string AssemblyCompanyString = "AlriLor/Jane Doe";
        public const string AssemblyCopyrightString = "Copyright © AlriLor/Jane Doe 2012";
        public const string Assembly_Description = "AlriLor Device Framework by Jane Doe";


        static VersionInfoClass()
        {
            var elems = BuildVersion.Split('.');
            if (elems.Length > 0)
                _MAJOR = int.Parse(elems[0]);
            if (elems.Length > 1)
                _MINOR = int.Parse(elems[1]);
            if (elems.Length > 2)
                _BUILD = int.Parse(elems[2]);
            if (elems.Length > 3)
                _REVISION = int.Parse(elems[3]);
        }
    }
}
