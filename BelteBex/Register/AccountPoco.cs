/*
 * Represents an account for XmlSerializer, with its scalar values and arrays of related license
 * assignments, license history, logins and devices. Arrays marked IsNullable write a nil wrapper
 * when null, while an empty array writes an empty wrapper, so the receiver can tell the two apart.
 * Child records such as DevicePoco point back to an AccountPoco, so a graph filled in both
 * directions cannot be serialized.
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
    public class AccountPoco : PocoBase {
        
        /// <summary>
        /// AccountId is written only when AccountIdSpecified is true; an id of 0 with the flag set
        /// is sent as 0.
        /// </summary>
        private int accountIdField;
        
        private bool accountIdFieldSpecified;
        
        /// <summary>
        /// Serialized as a wrapper element with one child per entry, in array order. A null array
        /// is written as a nil wrapper, not omitted.
        /// </summary>
        private AccountLicenseHistoryPoco[] accountLicenseHistoriesField;
        
        private AccountLicensePoco[] accountLicensesField;
        
        /// <summary>
        /// Holds AccountLoginPoco entries and is serialized the same way as the other arrays.
        /// </summary>
        private AccountLoginPoco[] accountLoginsField;
        
        /// <summary>
        /// While CreateModifyDateSpecified is false, the default DateTime.MinValue is kept out of
        /// the output.
        /// </summary>
        private System.DateTime createModifyDateField;
        
        private bool createModifyDateFieldSpecified;
        
        private string descriptionField;
        
        /// <summary>
        /// Each DevicePoco here can also point back to this account through its Account member.
        /// XmlSerializer fails on that loop, so only one direction may be filled when serializing.
        /// </summary>
        private DevicePoco[] devicesField;
        
        /// <summary>
        /// Disabled false and Disabled absent differ only by DisabledSpecified: with the flag false
        /// nothing is written, and with it true the element reads false.
        /// </summary>
        private bool disabledField;
        
        private bool disabledFieldSpecified;
        
        /// <summary>
        /// Name and Description are strings without Specified flags. Null writes a nil element, and
        /// an empty string writes an empty one.
        /// </summary>
        private string nameField;
        
        /// <remarks/>
        public int AccountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccountIdSpecified {
            get {
                return this.accountIdFieldSpecified;
            }
            set {
                this.accountIdFieldSpecified = value;
            }
        }
        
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
        public AccountLicensePoco[] AccountLicenses {
            get {
                return this.accountLicensesField;
            }
            set {
                this.accountLicensesField = value;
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
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public DevicePoco[] Devices {
            get {
                return this.devicesField;
            }
            set {
                this.devicesField = value;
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
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
#pragma warning restore 1591
