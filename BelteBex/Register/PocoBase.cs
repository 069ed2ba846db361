namespace BelteBex.Register {
    
    
    /// <summary>
    /// Base of the Poco data classes.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/alrilor.Poco.applicationserver")]
    public class PocoBase {
    }
}
