/*
 * Carries a registration reply message for XmlSerializer, built on MessageQueueMessage and
 * declared in its own XML namespace. It holds a PacketHeader, a Result value, raw registration
 * bytes and a file name.
 */
#pragma warning disable 1591

namespace BelteBex.Register {
    using System.Xml.Serialization;
    using System.Diagnostics;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/alrilor.DeviceRegistrationInterface")]
    public class PacketRegistrationReply : MessageQueueMessage {
        
        /// <summary>
        /// The file name string is written as given; null gives a nil element.
        /// </summary>
        private string deviceLicenseFileNameField;
        
        /// <summary>
        /// Header is a nested object written as its own element, or as a nil element when null.
        /// </summary>
        private PacketHeader headerField;
        
        /// <summary>
        /// Sent as base64 text; for example, 30 bytes become 40 characters.
        /// </summary>
        private byte[] registrationDataField;
        
        /// <summary>
        /// Result is the only member with a Specified flag, so it is omitted unless ResultSpecified
        /// is true, even when the other members are filled.
        /// </summary>
        private DeviceRegistrationReply resultField;
        
        private bool resultFieldSpecified;
        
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
        public PacketHeader Header {
            get {
                return this.headerField;
            }
            set {
                this.headerField = value;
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
        
        /// <remarks/>
        public DeviceRegistrationReply Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResultSpecified {
            // XmlSerializer checks this flag when writing Result, while XmlIgnore keeps the flag
            // itself out of the XML.
            get {
                return this.resultFieldSpecified;
            }
            set {
                this.resultFieldSpecified = value;
            }
        }
    }
}
#pragma warning restore 1591
