/*
 * A reply code serialized to XML; its only member, None, is also its zero default.
 */
namespace BelteBex.Register {
    
    
    /// <summary>
    /// Result of PacketRegistrationReply.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/alrilor.DeviceRegistrationInterface")]
    public enum DeviceRegistrationReply {
        None,
    }
}
