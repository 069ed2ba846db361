/*
 * Represents a user login for XmlSerializer, with name, email, password text, disabled and
 * sysadmin flags, a create or modify time, and arrays of account logins and license history
 * entries tied to it. Every value member has a Specified flag that decides whether it is written,
 * while strings and arrays are written as nil when null. No checks or conversions happen here;
 * values are stored and returned exactly as set.
 */
#pragma warning disable 1591

namespace BelteBex.Register {
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System;
    using System.ComponentModel;
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/alrilor.Poco.applicationserver")]
    public class LoginPoco : PocoBase {
        
        /// <summary>
        /// AccountLicenseHistoryPoco entries point back through their Login member, so a graph
        /// holding both directions cannot be serialized.
        /// </summary>
        private AccountLicenseHistoryPoco[] accountLicenseHistoriesField;
        
        private AccountLoginPoco[] accountLoginsField;
        
        /// <summary>
        /// A default instance holds DateTime.MinValue here with its flag false, so no date is sent
        /// until both are set.
        /// </summary>
        private System.DateTime createModifyDateField;
        
        private bool createModifyDateFieldSpecified;
        
        /// <summary>
        /// Disabled, like SysAdmin, is written only while its Specified flag is true.
        /// </summary>
        private bool disabledField;
        
        private bool disabledFieldSpecified;
        
        /// <summary>
        /// Email is stored as given, with no format check.
        /// </summary>
        private string emailField;
        
        /// <summary>
        /// A LoginId of 0 and an absent LoginId differ in the XML only through LoginIdSpecified:
        /// true writes 0, and false writes nothing.
        /// </summary>
        private int loginIdField;
        
        private bool loginIdFieldSpecified;
        
        private string nameField;
        
        /// <summary>
        /// Password is a plain string member; the serializer writes whatever text it holds as an
        /// element, and null as nil.
        /// </summary>
        private string passwordField;
        
        /// <summary>
        /// SysAdmin false is written only when SysAdminSpecified is true; otherwise the element is
        /// absent and the receiver sees no value.
        /// </summary>
        private bool sysAdminField;
        
        private bool sysAdminFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public AccountLicenseHistoryPoco[] AccountLicenseHistories {
            get {
                return this.accountLicenseHistoriesField;
            }
            set {
                this.accountLicenseHistoriesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public AccountLoginPoco[] AccountLogins {
            get {
                return this.accountLoginsField;
            }
            set {
                this.accountLoginsField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime CreateModifyDate {
            get {
                return this.createModifyDateField;
            }
            set {
                this.createModifyDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CreateModifyDateSpecified {
            get {
                return this.createModifyDateFieldSpecified;
            }
            set {
                this.createModifyDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool Disabled {
            get {
                return this.disabledField;
            }
            set {
                this.disabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisabledSpecified {
            get {
                return this.disabledFieldSpecified;
            }
            set {
                this.disabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public int LoginId {
            get {
                return this.loginIdField;
            }
            set {
                this.loginIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LoginIdSpecified {
            // The serializer pairs this flag with LoginId by the Specified suffix, so renaming
            // either one without the other breaks the pairing.
            get {
                return this.loginIdFieldSpecified;
            }
            set {
                this.loginIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        /// <remarks/>
        public bool SysAdmin {
            get {
                return this.sysAdminField;
            }
            set {
                this.sysAdminField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SysAdminSpecified {
            get {
                return this.sysAdminFieldSpecified;
            }
            set {
                this.sysAdminFieldSpecified = value;
            }
        }
    }
}
#pragma warning restore 1591
