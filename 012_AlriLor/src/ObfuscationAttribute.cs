using System;

/// <summary>
/// Several instances may sit on one target, each with its own Feature; derived classes do not
/// inherit any of them.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum |
          AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate,
                AllowMultiple = true, Inherited = false)]
public sealed class ObfuscationAttribute : Attribute {
    bool m_exclude;
    string m_feature;
    bool m_strip;
    bool m_applyToMembers;

    /// <summary>
    /// A bare attribute marks the target and its members as excluded from every feature, and asks
    /// for the attribute to be removed once applied.
    /// </summary>
    public ObfuscationAttribute() {
        m_applyToMembers = true;
        m_exclude = true;
        m_feature = "all";
        m_strip = true;
    }

    public bool ApplyToMembers {
        get { return m_applyToMembers; }
        set { m_applyToMembers = value; }
    }

    public bool Exclude {
        get { return m_exclude; }
        set { m_exclude = value; }
    }

    public string Feature {
        get { return m_feature; }
        set { m_feature = value; }
    }

    public bool StripAfterObfuscation {
        get { return m_strip; }
        set { m_strip = value; }
    }
}
