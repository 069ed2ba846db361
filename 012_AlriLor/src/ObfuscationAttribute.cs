using System;

/// <summary>
/// Merged with 002_VersionInfo/src/ObfuscationAttribute.cs, which holds the members and their defaults.
/// </summary>
public sealed partial class ObfuscationAttribute : Attribute
{
}
