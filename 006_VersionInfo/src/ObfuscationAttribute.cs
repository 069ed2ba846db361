using System;

/// <summary>
/// AllowMultiple lets one target carry several instances, one per Feature. Inherited = false keeps
/// the attribute off derived types.
/// </summary>
[AttributeUsage(
			(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum |
				AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
				AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate),
			AllowMultiple = true, Inherited = false)]
public sealed class ObfuscationAttribute : Attribute {
	private bool m_applyToMembers;
	private bool m_exclude;
	private string m_feature;
	private bool m_strip;

	/// <summary>
	/// By default the target and its members are excluded from every feature ("all"), and the
	/// attribute is marked for stripping.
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
