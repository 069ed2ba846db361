using System;
namespace VersionInfo
{
    internal static class VersionInfoClass
    {
        private const string BuildVersion = "1.0.0.17"; //1.0.0.17 - look in the AssemblyInfo.cs  Ensure this is where the buildVersion is located

        /// <summary>
        /// Assembly and file version both come from BuildVersion, so changing that one constant
        /// updates both and the parsed segments.
        /// </summary>
        public const string AssemblyVersionString = BuildVersion;
        public const string FileVersionString = BuildVersion;
        public const string AssemblyCompanyString = "AlriLor/Peter Lindqvist";
        public const string AssemblyCopyrightString = "Copyright © AlriLor/Peter Lindqvist 2012";
        public const string Assembly_Description = "AlriLor Device Framework by Peter Lindqvist";

        #region version Variables segments
                    /// <summary>
                    /// These fields are public and writable, so the read-only properties do not
                    /// stop other code from changing the values after the constructor runs.
                    /// </summary>
                    public static int _MAJOR;
            public static int MAJOR { get { return _MAJOR; } }

            public static int _MINOR;
            public static int MINOR { get { return _MINOR; } }

            public static int _BUILD;
            public static int BUILD { get { return _BUILD; } }

            public static int _REVISION;
            public static int REVISION { get { return _REVISION; } }

        #endregion
        static VersionInfoClass() //this is a static constructor
        {

            string[] verString = BuildVersion.Split('.');
            if (verString.Length > 0) _MAJOR = int.Parse(verString[0]);
            if (verString.Length > 1) _MINOR = int.Parse(verString[1]);
            if (verString.Length > 2) _BUILD = int.Parse(verString[2]);
            if (verString.Length > 3) _REVISION = int.Parse(verString[3]);
        }
    }
}
