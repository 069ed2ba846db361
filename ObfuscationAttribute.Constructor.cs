/*
 * Constructing the attribute without arguments sets three flags true and the feature to "all".
 */
using System;

public sealed partial class ObfuscationAttribute : Attribute {
	public ObfuscationAttribute() {
		m_applyToMembers = true;
		m_exclude = true;
		m_feature = "all";
		m_strip = true;
	}
}
