/*
 * Carries one license assignment for an account in XmlSerializer form. It has the same account,
 * license, quantity and allocation members as the history record, without login or timestamp. Each
 * int, enum and bool is written only while its Specified flag is true.
 */
#pragma warning disable 1591

namespace BelteBex.Register {
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/alrilor.Poco.applicationserver")]
    public class AccountLicensePoco : PocoBase {
        
        /// <summary>
        /// Account and AccountId are set separately: replacing Account with another AccountPoco
        /// leaves AccountId as it was, and both are sent.
        /// </summary>
        private AccountPoco accountField;
        
        private int accountIdField;
        
        /// <summary>
        /// A new instance starts with this false, so it sends no AccountId until the flag is set;
        /// deserializing an AccountId element sets it to true.
        /// </summary>
        private bool accountIdFieldSpecified;
        
        private int allocatedField;
        
        private bool allocatedFieldSpecified;
        
        /// <summary>
        /// A null License becomes a nil element. A License whose AccountLicenses array holds this
        /// object makes a cycle that XmlSerializer will not write.
        /// </summary>
        private LicensePoco licenseField;
        
        /// <summary>
        /// LicenseId is not derived from License, so a receiver can get a LicenseId that differs
        /// from License.LicenseId when the two are set apart.
        /// </summary>
        private LicenseEnum licenseIdField;
        
        private bool licenseIdFieldSpecified;
        
        /// <summary>
        /// Quantity carries no range check and no check against Allocated.
        /// </summary>
        private int quantityField;
        
        private bool quantityFieldSpecified;
        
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
            get {
                return this.accountIdFieldSpecified;
            }
            set {
                this.accountIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int Allocated {
            // Allocated returns the stored value unchanged; it is sent only while
            // AllocatedSpecified is true.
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
    }
}
#pragma warning restore 1591
