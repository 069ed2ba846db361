/*
 * Represents one registration of a device against a license for XmlSerializer, with the raw
 * registration and license payloads held as byte arrays. The byte arrays travel as base64 text,
 * the device and license appear both as objects and as ids, and every value member has a Specified
 * flag. IsPreAllocated is a nullable bool with IsNullable=true, so it has more output states than
 * the plain flags.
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
    public class DeviceRegistrationPoco : PocoBase {
        
        /// <summary>
        /// Device may hold a DevicePoco whose DeviceRegistrations include this object;
        /// XmlSerializer cannot write that loop.
        /// </summary>
        private DevicePoco deviceField;
        
        private int deviceIdField;
        
        private bool deviceIdFieldSpecified;
        
        /// <summary>
        /// IsPreAllocated has three output states. With IsPreAllocatedSpecified false, nothing is
        /// written. With the flag true and the value null, a nil element is written. With the flag
        /// true and the value true or false, that value is written.
        /// </summary>
        private Nullable<bool> isPreAllocatedField;
        
        private bool isPreAllocatedFieldSpecified;
        
        private LicensePoco licenseField;
        
        /// <summary>
        /// Written as base64 text, with every 3 bytes becoming 4 characters, so a 300-byte array
        /// becomes 400 characters. Null gives a nil element, while a zero-length array gives an
        /// element with no text.
        /// </summary>
        private byte[] licenseDataField;
        
        /// <summary>
        /// LicenseId may differ from License.LicenseId when both are set; nothing here checks them
        /// against each other.
        /// </summary>
        private LicenseEnum licenseIdField;
        
        private bool licenseIdFieldSpecified;
        
        /// <summary>
        /// The element name is taken from the property name as written, so renaming
        /// RegisterationDate changes the XML element the other side must read.
        /// </summary>
        private System.DateTime registerationDateField;
        
        private bool registerationDateFieldSpecified;
        
        /// <summary>
        /// Uses the same base64 encoding as LicenseData, and this class passes the bytes through
        /// without reading them.
        /// </summary>
        private byte[] registrationDataField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public DevicePoco Device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }
        
        /// <remarks/>
        public int DeviceId {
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
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Nullable<bool> IsPreAllocated {
            get {
                return this.isPreAllocatedField;
            }
            set {
                this.isPreAllocatedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsPreAllocatedSpecified {
            get {
                return this.isPreAllocatedFieldSpecified;
            }
            set {
                this.isPreAllocatedFieldSpecified = value;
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
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        public byte[] LicenseData {
            get {
                return this.licenseDataField;
            }
            set {
                this.licenseDataField = value;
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
        public System.DateTime RegisterationDate {
            get {
                return this.registerationDateField;
            }
            set {
                this.registerationDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegisterationDateSpecified {
            get {
                return this.registerationDateFieldSpecified;
            }
            set {
                this.registerationDateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)]
        public byte[] RegistrationData {
            get {
                return this.registrationDataField;
            }
            set {
                this.registrationDataField = value;
            }
        }
    }
}
#pragma warning restore 1591
