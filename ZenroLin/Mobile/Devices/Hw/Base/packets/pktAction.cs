/*
 * Packet for device actions. The constructor tags it as Action, and HwClient reads Payload as
 * barcode bytes, an encoded image or an ASCII file name, depending on Action and IsFileName.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base.packets
{
    public class pktAction : pktBase
    {
        public pktAction()
            : base()
        {
            this.PacketType = HwPacketType.Action;
        }

        public ActionType Action { get; set; }

        public ActionStatus Status { get; set; }

        public bool IsAck { get; set; }

        public byte[] Payload { get; set; }

        public string PayloadMeta { get; set; }

        public string Caption { get; set; }

        public bool IsFileName { get; set; }

        public bool TimestampImage { get; set; }
    }
}
