namespace BelteBex.Register {
    
    
    /// <summary>
    /// Header of PacketRegistrationReply.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/AlriLor.Types")]
    public class PacketHeader {
    }
}
