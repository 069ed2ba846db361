/*
 * Represents a license kind for XmlSerializer. It is identified by a LicenseEnum value and carries
 * a name, a description and the account licenses, history records and device registrations that
 * refer to it. Only LicenseId has a Specified flag; the strings and arrays are written whenever
 * present, and as nil when null.
 */
#pragma warning disable 1591

namespace BelteBex.Register {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ComponentModel;
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/alrilor.Poco.applicationserver")]
    public class LicensePoco : PocoBase {
        
        /// <summary>
        /// The records in these three arrays each point back through their License member. Filling
        /// both sides makes a loop that XmlSerializer cannot write.
        /// </summary>
        private AccountLicenseHistoryPoco[] accountLicenseHistoriesField;
        
        private AccountLicensePoco[] accountLicensesField;
        
        private string descriptionField;
        
        /// <summary>
        /// Each device registration is written as a child element of a DeviceRegistrations wrapper,
        /// in array order.
        /// </summary>
        private DeviceRegistrationPoco[] deviceRegistrationsField;
        
        /// <summary>
        /// LicenseId is the only value member, so it alone needs a Specified flag; with
        /// LicenseIdSpecified false, the license goes out without any id.
        /// </summary>
        private LicenseEnum licenseIdField;
        
        private bool licenseIdFieldSpecified;
        
        /// <summary>
        /// A null Name is sent as nil and an empty string as an empty element, so the two stay
        /// distinct.
        /// </summary>
        private string nameField;
        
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
        public DeviceRegistrationPoco[] DeviceRegistrations {
            get {
                return this.deviceRegistrationsField;
            }
            set {
                this.deviceRegistrationsField = value;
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
