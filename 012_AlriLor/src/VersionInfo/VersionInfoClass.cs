using System;

namespace VersionInfo
{
    static class VersionInfoClass
    { 
    #region Verion Info Declaration
        /// <summary>
        /// Only this constant feeds MAJOR through REVISION, not AssemblyVersionString.
        /// </summary>
        private const string BuildVersion = "1.0.0.17";

        public static int _MAJOR;
        public static int _MINOR;
        public static int _BUILD;
        public static int _REVISION;

        //Update Versions here
        public const string AssemblyVersionString = "1.0.0.17";
        public const string FileVersionString = "1.0.0.17";

        public const string AssemblyCompanyString = "AlriLor/Sample Author";
        public const string AssemblyCopyrightString = "Copyright © AlriLor/Sample Author 2012";
        public const string Assembly_Description = "AlriLor Device Framework by Sample Author";
        #endregion

    static VersionInfoClass()
    { 
         string[] version_members = BuildVersion.Split('.');

        // A non-numeric part makes int.Parse throw, so the type fails to initialize.
        if (version_members.Length > 0) _MAJOR = int.Parse(version_members[0]);

        if (version_members.Length > 1) _MINOR = int.Parse(version_members[1]);

        if (version_members.Length > 2) _BUILD = int.Parse(version_members[2]);

        if (version_members.Length > 3) _REVISION = int.Parse(version_members[3]);
    }

    public static int MAJOR
    {
        get { return _MAJOR; }
    }


    public static int MINOR
    {
        get { return _MINOR; }
    }

    public static int BUILD
    {
        get { return _BUILD; }
    }

    public static int REVISION
    {
        get { return _REVISION; }
    }


    }
}
