namespace BelteBex.Register {
    
    
    /// <summary>
    /// Licence type of the Poco LicenseId members.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/alrilor.Poco.applicationserver")]
    public enum LicenseEnum {
        None,
    }
}
