/*
 * Carries a license result message for XmlSerializer, built on MessageQueueMessage, with a success
 * flag, an error text, a file name and the license bytes. Its type is declared in a different XML
 * namespace from the Poco classes, so receivers match it by that namespace.
 */
#pragma warning disable 1591

namespace BelteBex.Register {
    using System.Diagnostics;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/AlriLor.Types")]
    public class PacketLicenseData : MessageQueueMessage {
        
        /// <summary>
        /// The file name is plain text, stored with no path check.
        /// </summary>
        private string deviceLicenseFileNameField;
        
        /// <summary>
        /// ErrorString has no link to RegisterSuccess in this class, so both may be set at once.
        /// </summary>
        private string errorStringField;
        
        /// <summary>
        /// License bytes go out as base64 text, four characters for every three bytes; null becomes
        /// a nil element.
        /// </summary>
        private byte[] licenseDataField;
        
        /// <summary>
        /// RegisterSuccess is written only when RegisterSuccessSpecified is true, so a reply with
        /// the flag unset carries neither true nor false.
        /// </summary>
        private bool registerSuccessField;
        
        private bool registerSuccessFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string DeviceLicenseFileName {
            get {
                return this.deviceLicenseFileNameField;
            }
            set {
                this.deviceLicenseFileNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ErrorString {
            get {
                return this.errorStringField;
            }
            set {
                this.errorStringField = value;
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
        public bool RegisterSuccess {
            get {
                return this.registerSuccessField;
            }
            set {
                this.registerSuccessField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegisterSuccessSpecified {
            get {
                return this.registerSuccessFieldSpecified;
            }
            set {
                this.registerSuccessFieldSpecified = value;
            }
        }
    }
}
#pragma warning restore 1591
