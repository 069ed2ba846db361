namespace BelteBex.Register {
    
    
    /// <summary>
    /// Base of the packets.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/AlriLor.Types")]
    public class MessageQueueMessage {
    }
}
