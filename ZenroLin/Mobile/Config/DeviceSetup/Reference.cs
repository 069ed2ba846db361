/*
 * A SOAP client for a device-setup web service, together with the data types its replies are
 * deserialized into. DeviceSetup offers four web methods, each in a blocking form and a Begin/End
 * pair. Every form hands its arguments in an object array to the base protocol class, which
 * serializes them into a document/literal wrapped request and gives the reply back as an array
 * whose first slot is cast to the typed result. Each web method names AuthHeaderValue in a
 * SoapHeaderAttribute, so whatever that property holds at call time travels as a SOAP header.
 * AuthHeader, Upgrade, Dependency and DeviceConfigFile are plain property bags mapped by
 * XmlSerializer, and the missing-XML-comment warning is suppressed up to the end of the file.
 */
#pragma warning disable 1591

namespace ZenroLin.Mobile.Config.DeviceSetup {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Web.Services.WebServiceBindingAttribute(Name="DeviceSetupSoap", Namespace="http://tempuri.org/")]
    public partial class DeviceSetup : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Backing store for the header; the same instance goes out with every call until it is
        /// replaced.
        /// </summary>
        private AuthHeader authHeaderValueField;
        
        /// <remarks/>
        public DeviceSetup() {
            // Only a default endpoint: assign Url before calling to reach another server, for
            // example a value built by BaseConfig.GetLicenseServerService.
            this.Url = "http://localhost:801/Services/DeviceSetup.asmx";
        }
        
        /// <remarks/>
        public AuthHeader AuthHeaderValue {
            // The protocol class finds this member through the name string in each
            // SoapHeaderAttribute, so renaming the property means changing every one of those
            // strings.
            get {
                return this.authHeaderValueField;
            }
            set {
                this.authHeaderValueField = value;
            }
        }
        
        /// <remarks/>
        [global::System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDeviceConfigs", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DeviceConfigFile[] GetDeviceConfigs(string configKey, string deviceInfo) {
            // Invoke looks up this method's metadata by the name "GetDeviceConfigs", so the string
            // must equal the method name. The array must list the arguments in parameter order,
            // because they are bound to the request by position.
            object[] results = this.Invoke("GetDeviceConfigs", new object[] {
                        configKey,
                        deviceInfo});
            // results[0] holds the web method's return value; the cast relies on the reply
            // matching the declared DeviceConfigFile[] type.
            return ((DeviceConfigFile[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDeviceConfigs(string configKey, string deviceInfo, System.AsyncCallback callback, object asyncState) {
            // Starts the same request without blocking; callback, if given, runs when it
            // completes, and asyncState comes back through the IAsyncResult.
            return this.BeginInvoke("GetDeviceConfigs", new object[] {
                        configKey,
                        deviceInfo}, callback, asyncState);
        }
        
        /// <remarks/>
        public DeviceConfigFile[] EndGetDeviceConfigs(System.IAsyncResult asyncResult) {
            // Must receive the IAsyncResult from BeginGetDeviceConfigs. A failure during the call,
            // such as a SOAP fault or a network error, is thrown here rather than at Begin.
            object[] results = this.EndInvoke(asyncResult);
            return ((DeviceConfigFile[])(results[0]));
        }
        
        /// <remarks/>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDependencies", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [global::System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        public Dependency[] GetDependencies(string deviceDependencyFolder, string configKey, string deviceInfo) {
            // Same pattern as GetDeviceConfigs with three positional arguments; the order
            // deviceDependencyFolder, configKey, deviceInfo must match the parameter list.
            object[] results = this.Invoke("GetDependencies", new object[] {
                        deviceDependencyFolder,
                        configKey,
                        deviceInfo});
            return ((Dependency[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDependencies(string deviceDependencyFolder, string configKey, string deviceInfo, System.AsyncCallback callback, object asyncState) {
            // The asynchronous form must keep the same argument order as the blocking call, since
            // both are mapped through the GetDependencies metadata.
            return this.BeginInvoke("GetDependencies", new object[] {
                        deviceDependencyFolder,
                        configKey,
                        deviceInfo}, callback, asyncState);
        }
        
        /// <remarks/>
        public Dependency[] EndGetDependencies(System.IAsyncResult asyncResult) {
            // Blocks until the request has finished if it has not already, then yields the
            // Dependency array from the first result slot.
            object[] results = this.EndInvoke(asyncResult);
            return ((Dependency[])(results[0]));
        }
        
        /// <remarks/>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDeviceUpgrades", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [global::System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        public Upgrade[] GetDeviceUpgrades(string configKey, [global::System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<System.Guid> lastDeviceUpgradeGuid, string version, string deviceInfo) {
            // lastDeviceUpgradeGuid may be null: XmlElement IsNullable=true makes the serializer
            // send an element marked xsi:nil instead of leaving it out.
            object[] results = this.Invoke("GetDeviceUpgrades", new object[] {
                        configKey,
                        lastDeviceUpgradeGuid,
                        version,
                        deviceInfo});
            // Only results[0] is read, because the method has no out or ref parameters that would
            // fill further slots.
            return ((Upgrade[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDeviceUpgrades(string configKey, System.Nullable<System.Guid> lastDeviceUpgradeGuid, string version, string deviceInfo, System.AsyncCallback callback, object asyncState) {
            // The nullable Guid is passed as is; its nil mapping comes from the attribute on the
            // blocking method, which BeginInvoke finds by name.
            return this.BeginInvoke("GetDeviceUpgrades", new object[] {
                        configKey,
                        lastDeviceUpgradeGuid,
                        version,
                        deviceInfo}, callback, asyncState);
        }
        
        /// <remarks/>
        public Upgrade[] EndGetDeviceUpgrades(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Upgrade[])(results[0]));
        }
        
        /// <remarks/>
        [global::System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetDeviceConfigChanges", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DeviceConfigFile[] GetDeviceConfigChanges(string configKey, string deviceInfo, System.DateTime lastConfigUpdate) {
            // DateTime is a value type, so this element is always present; an unset value goes out
            // as DateTime.MinValue.
            object[] results = this.Invoke("GetDeviceConfigChanges", new object[] {
                        configKey,
                        deviceInfo,
                        lastConfigUpdate});
            // DeviceConfigFile is shared by both config calls, so a full fetch and a change fetch
            // return the same shape.
            return ((DeviceConfigFile[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDeviceConfigChanges(string configKey, string deviceInfo, System.DateTime lastConfigUpdate, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDeviceConfigChanges", new object[] {
                        configKey,
                        deviceInfo,
                        lastConfigUpdate}, callback, asyncState);
        }
        
        /// <remarks/>
        public DeviceConfigFile[] EndGetDeviceConfigChanges(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DeviceConfigFile[])(results[0]));
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [global::System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public partial class AuthHeader : System.Web.Services.Protocols.SoapHeader {
        
        /// <summary>
        /// Username and Password are serialized as child elements of the AuthHeader header element.
        /// </summary>
        private string usernameField;
        
        private string passwordField;
        
        /// <summary>
        /// Through XmlAnyAttribute, keeps any attributes on the header element that match no
        /// property, and writes them back out when the header is serialized.
        /// </summary>
        private System.Xml.XmlAttribute[] anyAttrField;
        
        /// <remarks/>
        public string Username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
        
        /// <remarks/>
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Upgrade {
        
        /// <summary>
        /// Mirrors one upgrade record returned by GetDeviceUpgrades. XmlSerializer fills each field
        /// through its public property by element name, so the property names are part of the wire
        /// format.
        /// </summary>
        private System.Guid deviceUpgradeGuidField;
        
        private string upgradeFileDestinationField;
        
        private string upgradeFileLocationField;
        
        /// <summary>
        /// Bools and DateTime are value types, so a missing element leaves them false or
        /// DateTime.MinValue rather than null.
        /// </summary>
        private bool executeFileField;
        
        private bool doNotOverwriteField;
        
        private bool rebootField;
        
        private string versionField;
        
        private string mD5ChecksumField;
        
        private System.DateTime creationDateField;
        
        /// <remarks/>
        public System.Guid DeviceUpgradeGuid {
            get {
                return this.deviceUpgradeGuidField;
            }
            set {
                this.deviceUpgradeGuidField = value;
            }
        }
        
        /// <remarks/>
        public string UpgradeFileDestination {
            get {
                return this.upgradeFileDestinationField;
            }
            set {
                this.upgradeFileDestinationField = value;
            }
        }
        
        /// <remarks/>
        public string UpgradeFileLocation {
            get {
                return this.upgradeFileLocationField;
            }
            set {
                this.upgradeFileLocationField = value;
            }
        }
        
        /// <remarks/>
        public bool ExecuteFile {
            get {
                return this.executeFileField;
            }
            set {
                this.executeFileField = value;
            }
        }
        
        /// <remarks/>
        public bool DoNotOverwrite {
            get {
                return this.doNotOverwriteField;
            }
            set {
                this.doNotOverwriteField = value;
            }
        }
        
        /// <remarks/>
        public bool Reboot {
            get {
                return this.rebootField;
            }
            set {
                this.rebootField = value;
            }
        }
        
        /// <remarks/>
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        public string MD5Checksum {
            get {
                return this.mD5ChecksumField;
            }
            set {
                this.mD5ChecksumField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime CreationDate {
            get {
                return this.creationDateField;
            }
            set {
                this.creationDateField = value;
            }
        }
    }

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Dependency {
        
        /// <summary>
        /// One entry returned by GetDependencies, pairing a Url string with a last-updated time and
        /// checksum text.
        /// </summary>
        private string urlField;
        
        private System.DateTime lastUpdatedDateField;
        
        private string mD5ChecksumField;
        
        /// <remarks/>
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastUpdatedDate {
            get {
                return this.lastUpdatedDateField;
            }
            set {
                this.lastUpdatedDateField = value;
            }
        }
        
        /// <remarks/>
        public string MD5Checksum {
            get {
                return this.mD5ChecksumField;
            }
            set {
                this.mD5ChecksumField = value;
            }
        }
    }

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class DeviceConfigFile {
        
        /// <summary>
        /// One entry from GetDeviceConfigs or GetDeviceConfigChanges: a file name, the whole Body
        /// as a single string, and its LastUpdated time.
        /// </summary>
        private string fileNameField;
        
        private string bodyField;
        
        private System.DateTime lastUpdatedField;
        
        /// <remarks/>
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        /// <remarks/>
        public string Body {
            get {
                return this.bodyField;
            }
            set {
                this.bodyField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime LastUpdated {
            get {
                return this.lastUpdatedField;
            }
            set {
                this.lastUpdatedField = value;
            }
        }
    }
}

#pragma warning restore 1591
