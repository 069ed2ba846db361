namespace VersionInfo
{

	
	internal static partial class VersionInfoClass
	{
		
		#region Constants
		
		/// <summary>
		/// Private: only code in a part of VersionInfoClass can read these.
		/// </summary>
		private const string AssemblyCompany = "Sample Vendor/Jan Sample";
		
		private const string AssemblyCopyright = "Copyright © Sample Vendor/Jan Sample 2012";
		
		private const string Description = "Sample Vendor eSkan Emulator Jan Sample";
	
		#endregion
	}
}
