namespace VersionInfo {
  internal static class VersionInfoClass {
    private const string BuildVersion = "1.0.0.17";
    public const string AssemblyVersionString = "1.0.0.17";
    public const string FileVersionString = "1.0.0.17";
    public const string AssemblyCompanyString = "AlriLor/Jan Sample";
    public const string AssemblyCopyrightString = "Copyright © AlriLor/Jan Sample 2012";
    public const string Assembly_Description = "AlriLor Device Framework by Jan Sample";
    public static int _MAJOR = 0;
    public static int _MINOR = 0;
    public static int _BUILD = 0;
    public static int _REVISION = 0;

    static VersionInfoClass() {
      string[] bvs = BuildVersion.Split('.');
      if (bvs.Length > 0) {
        _MAJOR = int.Parse(bvs[0]);
      }
      if (bvs.Length > 1) {
        _MINOR = int.Parse(bvs[1]);
      }
      if (bvs.Length > 2) {
        _BUILD = int.Parse(bvs[2]);
      }
      if (bvs.Length > 3) {
        _REVISION = int.Parse(bvs[3]);
      }
    }

    public static int MAJOR {
      get { return _MAJOR; }
    }

    public static int MINOR {
      get { return _MINOR; }
    }

    public static int BUILD {
      get { return _BUILD; }
    }

    public static int REVISION {
      get { return _REVISION; }
    }

  }
}
