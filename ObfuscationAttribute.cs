/*
 * Declares an attribute that can be placed several times on any of the listed targets and is not
 * inherited by derived types. It holds four options in backing fields, which plain properties
 * return and replace without checks.
 */
using System;

/// The ObfuscationAttribute, which translates into specific types of obfuscation for classes, enums, methods etc., 
/// supported by the obfuscation tool.

[Obfuscation(Feature = "all", Exclude = false, ApplyToMembers = true, StripAfterObfuscation = true)]
[AttributeUsage(AttributeTargets.Assembly |
                AttributeTargets.Class |
                AttributeTargets.Struct |
                AttributeTargets.Enum |
                AttributeTargets.Method |
                AttributeTargets.Property |
                AttributeTargets.Field |
                AttributeTargets.Event |
                AttributeTargets.Interface |
                AttributeTargets.Parameter |
                AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
public sealed partial class ObfuscationAttribute : Attribute
{
    /// <summary>
    /// A usage that sets no named argument gets these defaults. Exclude starts true, so an instance
    /// that leaves it unset reads as excluded; that is why the usage on this class passes Exclude =
    /// false explicitly.
    /// </summary>
    bool m_applyToMembers = true;
    bool m_exclude = true;
    string m_feature = "all";
    bool m_strip = true;

    public bool ApplyToMembers
    {
        get
        {
            return m_applyToMembers;
        }

        set
        {
            m_applyToMembers = value;
        }
    }

    public bool Exclude
    {
        get
        {
            return m_exclude;
        }

        set
        {
            m_exclude = value;
        }
    }

    public string Feature
    {
        get
        {
            return m_feature;
        }

        set
        {
            // Any string is stored unchecked, including null; an unset Feature reads "all".
            m_feature = value;
        }
    }

    public bool StripAfterObfuscation
    {
        get
        {
            return m_strip;
        }

        set
        {
            m_strip = value;
        }
    }
}
