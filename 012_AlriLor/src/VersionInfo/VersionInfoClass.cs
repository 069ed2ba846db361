namespace VersionInfo
{
    /// <summary>
    /// Merged with 002_VersionInfo/src/VersionInfo/VersionInfoClass.cs, whose version values the library keeps.
    /// </summary>
    static partial class VersionInfoClass
    {
    }
}
