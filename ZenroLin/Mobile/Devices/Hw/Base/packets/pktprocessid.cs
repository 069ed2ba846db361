/*
 * Packet for asking for and reporting the process id; its constructor sets the header type to
 * ProcessId.
 */
using System;

namespace ZenroLin.Mobile.Devices.Hw.Base.packets
{
    [Serializable]
    public class pktProcessId : pktBase
    {
        public pktProcessId()
        {
            PacketType = HwPacketType.ProcessId;
        }

        public int ProcessId { get; set; }
    }
}
