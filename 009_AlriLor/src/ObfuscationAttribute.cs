using System;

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
                 AttributeTargets.Delegate,
                 AllowMultiple = true, // multiuse attribute
                 Inherited = false // No derived classes can share this attrib
)]
sealed public class ObfuscationAttribute : Attribute
{
    /// <summary>
    /// All three flags default to true and Feature to "all", so a bare use turns every option on.
    /// </summary>
    public ObfuscationAttribute()
    {
        m_applyToMembers = true;
        m_exclude = true;
        m_feature = "all";
        m_strip = true;
    }

    public bool ApplyToMembers
    {
        get { return m_applyToMembers; }
        set { m_applyToMembers = value; }
    }

    public bool Exclude
    {
        get { return m_exclude; }
        set { m_exclude = value; }
    }

    /// <summary>
    /// Any string is accepted as is, including null.
    /// </summary>
    public string Feature
    {
        get { return m_feature; }
        set { m_feature = value; }
    }

    public bool StripAfterObfuscation
    {
        get { return m_strip; }
        set { m_strip = value; }
    }

    private bool m_applyToMembers;
    private bool m_exclude;
    private String m_feature;
    private bool m_strip;
} // ObfuscationAttribute
