using System;
using System.IO;
using System.Xml.Serialization;

namespace ZenroLin.Mobile.DecoderService.Types
{
    /// <summary>
    /// Packet type, sent as a little-endian ushort after the "OIRQ"/"OIRE" signature.
    /// </summary>
    public enum IOPacketType : ushort
    {
        DecoderAnpr = 1,
        DecoderBarcode = 2,
        DecoderProcessId = 3
    }

    /// <summary>
    /// Base of the packets between the decoder program and its client; each travels as the XML
    /// of its own type.
    /// </summary>
    public abstract class OIDecoderPacket
    {
        public IOPacketType PacketType { get; set; }

        public string LoggerUserName { get; set; }
    }

    public class OIDecoderPacketAnpr : OIDecoderPacket
    {
        public OIDecoderPacketAnpr()
        {
            PacketType = IOPacketType.DecoderAnpr;
        }

        public byte[] Request { get; set; }

        public OIPlates Result { get; set; }
    }

    public class OIDecodePacketBarcode : OIDecoderPacket
    {
        public OIDecodePacketBarcode()
        {
            PacketType = IOPacketType.DecoderBarcode;
        }

        public byte[] Request { get; set; }

        /// <summary>
        /// Any credential subtype the decoder program returns.
        /// </summary>
        [XmlElement(typeof(OICredBase))]
        [XmlElement(typeof(OICredPerson))]
        [XmlElement(typeof(OISADL))]
        [XmlElement(typeof(OISAVL))]
        [XmlElement(typeof(OISAID))]
        public OICredBase Credential { get; set; }
    }

    public class OIDecoderPacketProcessId : OIDecoderPacket
    {
        public OIDecoderPacketProcessId()
        {
            PacketType = IOPacketType.DecoderProcessId;
        }

        public int ProcessId { get; set; }
    }

    public static class OIPacketHelper
    {
        /// <summary>
        /// Reads the XML body of a packet of the given type; an unknown type gives null.
        /// </summary>
        public static OIDecoderPacket ParsePacket(IOPacketType type, byte[] packet)
        {
            Type packetClass;
            switch (type)
            {
                case IOPacketType.DecoderAnpr:
                    packetClass = typeof(OIDecoderPacketAnpr);
                    break;
                case IOPacketType.DecoderBarcode:
                    packetClass = typeof(OIDecodePacketBarcode);
                    break;
                case IOPacketType.DecoderProcessId:
                    packetClass = typeof(OIDecoderPacketProcessId);
                    break;
                default:
                    return null;
            }
            using (MemoryStream ms = new MemoryStream(packet))
            {
                return (OIDecoderPacket)new XmlSerializer(packetClass).Deserialize(ms);
            }
        }
    }
}
