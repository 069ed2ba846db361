namespace VersionInfo
{

	
	internal static class VersionInfoClass
	{
		
		// Example BuildVersion "1.0.0.6"
		private const string BuildVersion = "1.0.0.49";

		#region ReadOnly
		/// <summary>
		/// Both version strings share BuildVersion, so changing it moves assembly and file versions
		/// together.
		/// </summary>
		public const string AssemblyVersionString = BuildVersion;

		public const string FileVersionString = BuildVersion;
		
		public const string AssemblyCompanyString = AssemblyCompany;
		
		public const string AssemblyCopyrightString = AssemblyCopyright;
		
		public const string Assembly_Description = Description;  
		
		#region Constants
		
		private const string AssemblyCompany = "Sample Vendor/Jan Sample";
		
		private const string AssemblyCopyright = "Copyright © Sample Vendor/Jan Sample 2012";
		
		private const string Description = "Sample Vendor eSkan Emulator Jan Sample";
	
		#endregion
		
		#endregion
		
		#region Static Methods
		
		static VersionInfoClass()
		{
			var _version = BuildVersion.Split('.');
			if (_version.Length > 0) _MAJOR = int.Parse(_version[0]); // Major
			if (_version.Length > 1) _MINOR = int.Parse(_version[1]); // Minor
			if (_version.Length > 2) _BUILD = int.Parse(_version[2]); // Build
			if (_version.Length > 3) _REVISION = int.Parse(_version[3]); // Revision
		}
		
		#endregion
		
		#region Properties

		/// <summary>
		/// These initializers are textually above nothing that reads them first, since field
		/// initializers run before the static constructor body, so parsed values overwrite the
		/// zeros.
		/// </summary>
		public static int _MAJOR = 0; // Major
		
		public static int _MINOR = 0; // Minor
		
		public static int _BUILD = 0; // Build
		
		public static int _REVISION = 0; // Revision
		
		public static int MAJOR { get { return _MAJOR; } }
		
		public static int MINOR { get { return _MINOR; } }
		
		public static int BUILD { get { return _BUILD; } }
		
		public static int REVISION { get { return _REVISION; } }
	
		#endregion
	}
}
