/*
 * Carries one account license history record as XML through XmlSerializer. Each int, enum, bool
 * and DateTime member has a bool Specified flag that decides whether its element is written, and
 * the serializer sets that flag when it reads the element back. Object references sit beside plain
 * ids, such as Account next to AccountId and Login next to LoginId, and nothing in the class keeps
 * each pair in step.
 */
#pragma warning disable 1591

namespace BelteBex.Register {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/alrilor.Poco.applicationserver")]
    public class AccountLicenseHistoryPoco : PocoBase {
        
        /// <summary>
        /// Because of IsNullable=true, a null Account is written as an element marked xsi:nil
        /// instead of being left out. If the same AccountPoco also lists this record in
        /// AccountLicenseHistories, the graph loops, and XmlSerializer refuses to serialize it.
        /// </summary>
        private AccountPoco accountField;
        
        private int accountIdField;
        
        /// <summary>
        /// Stays false until code sets it or the serializer reads an AccountId element. While it is
        /// false, AccountId is left out of the output, so AccountId = 7 with this flag false sends
        /// no id at all.
        /// </summary>
        private bool accountIdFieldSpecified;
        
        private int allocatedField;
        
        private bool allocatedFieldSpecified;
        
        private LicensePoco licenseField;
        
        /// <summary>
        /// LicenseId is written only when LicenseIdSpecified is true, so the enum's default is not
        /// sent unless the flag is set.
        /// </summary>
        private LicenseEnum licenseIdField;
        
        private bool licenseIdFieldSpecified;
        
        private LoginPoco loginField;
        
        private int loginIdField;
        
        private bool loginIdFieldSpecified;
        
        /// <summary>
        /// No code here relates Quantity to Allocated; each is stored and serialized exactly as
        /// given.
        /// </summary>
        private int quantityField;
        
        private bool quantityFieldSpecified;
        
        /// <summary>
        /// Defaults to DateTime.MinValue; with TimestampSpecified false the element is skipped, so
        /// an unset Timestamp is not sent as MinValue.
        /// </summary>
        private System.DateTime timestampField;
        
        private bool timestampFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public AccountPoco Account {
            get {
                return this.accountField;
            }
            set {
                this.accountField = value;
            }
        }
        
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
            // XmlIgnore keeps the flag itself out of the XML, but the serializer still finds it by
            // the property name plus Specified and consults it for AccountId.
            get {
                return this.accountIdFieldSpecified;
            }
            set {
                this.accountIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int Allocated {
            get {
                return this.allocatedField;
            }
            set {
                this.allocatedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllocatedSpecified {
            get {
                return this.allocatedFieldSpecified;
            }
            set {
                this.allocatedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public LicensePoco License {
            get {
                return this.licenseField;
            }
            set {
                this.licenseField = value;
            }
        }
        
        /// <remarks/>
        public LicenseEnum LicenseId {
            get {
                return this.licenseIdField;
            }
            set {
                this.licenseIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LicenseIdSpecified {
            get {
                return this.licenseIdFieldSpecified;
            }
            set {
                this.licenseIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public LoginPoco Login {
            // Login is a second back-reference, written as a nil element when null; a LoginPoco
            // listing this record in its own array forms the same kind of loop as Account.
            get {
                return this.loginField;
            }
            set {
                this.loginField = value;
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
            // Setting LoginId does not touch this flag; both must be set, or the id is dropped on
            // output.
            get {
                return this.loginIdFieldSpecified;
            }
            set {
                this.loginIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantitySpecified {
            get {
                return this.quantityFieldSpecified;
            }
            set {
                this.quantityFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime Timestamp {
            // How XmlSerializer writes this depends on the DateTime's Kind: Utc values carry a Z
            // suffix and Local values carry an offset.
            get {
                return this.timestampField;
            }
            set {
                this.timestampField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimestampSpecified {
            get {
                return this.timestampFieldSpecified;
            }
            set {
                this.timestampFieldSpecified = value;
            }
        }
    }
}
#pragma warning restore 1591
