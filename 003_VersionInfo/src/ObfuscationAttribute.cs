using System;

/// <summary>
/// AllowMultiple lets one element carry several instances, each with its own Feature. Inherited is
/// false, so derived classes do not pick it up.
/// </summary>
[AttributeUsage(
  AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum |
  AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
  AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate,
  AllowMultiple=true, Inherited=false)]
public sealed class ObfuscationAttribute : Attribute
{
   // The default value is "all".
   public   String Feature { get { return m_feature; }  set { m_feature = value; }}
   private  String m_feature = "all";

   // The default is true.
   public   bool   Exclude       { get { return m_exclude; }  set { m_exclude = value; }}
   private  bool   m_exclude     = true;

   // The default value is true.
   public   bool   ApplyToMembers { get { return m_applyToMembers; }  set { m_applyToMembers = value; }}
   private  bool   m_applyToMembers = true;

   // The default is true.
   public   bool   StripAfterObfuscation   { get { return m_strip; }  set { m_strip = value; }}
   private  bool   m_strip = true;
}
