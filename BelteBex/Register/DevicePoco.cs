/*
 * Represents a device under an account for XmlSerializer: its id, name, serial, disabled state,
 * owning account and the registrations made for it. The account is held both as an AccountPoco
 * reference and as AccountId, and the class does not relate the two. Value members are written
 * only when their Specified flags are true.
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
    public class DevicePoco : PocoBase {
        
        /// <summary>
        /// Points back to the owning account. When that AccountPoco also lists this device in
        /// Devices, serializing the pair loops and XmlSerializer throws.
        /// </summary>
        private AccountPoco accountField;
        
        private int accountIdField;
        
        private bool accountIdFieldSpecified;
        
        /// <summary>
        /// DeviceId stays 0 until assigned and is skipped on output unless DeviceIdSpecified is
        /// true, so a new instance sends no id.
        /// </summary>
        private int deviceIdField;
        
        private bool deviceIdFieldSpecified;
        
        /// <summary>
        /// Each DeviceRegistrationPoco in this array may point back through its Device member,
        /// which is the same loop problem as with Account.
        /// </summary>
        private DeviceRegistrationPoco[] deviceRegistrationsField;
        
        private bool disabledField;
        
        /// <summary>
        /// With DisabledSpecified false, Disabled is left out of the XML, so the receiver sees no
        /// value rather than false.
        /// </summary>
        private bool disabledFieldSpecified;
        
        private string nameField;
        
        /// <summary>
        /// Serial is stored as plain text with no format check; null gives a nil element.
        /// </summary>
        private string serialField;
        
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
        public int DeviceId {
            // Returns the stored id as is; the getter does not consult DeviceIdSpecified, so 0 can
            // mean either unset or an actual 0.
            get {
                return this.deviceIdField;
            }
            set {
                this.deviceIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DeviceIdSpecified {
            get {
                return this.deviceIdFieldSpecified;
            }
            set {
                this.deviceIdFieldSpecified = value;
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Serial {
            get {
                return this.serialField;
            }
            set {
                this.serialField = value;
            }
        }
    }
}
#pragma warning restore 1591
