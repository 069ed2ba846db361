/*
 * Base class for packets, carrying the packet type that PacketEncode writes into the header and
 * the sender's user name for logging.
 */
using System;
using ZenroLin.Mobile.Core;

namespace ZenroLin.Mobile.Devices.Hw.Base.packets
{
    [Serializable]
    public class pktBase
    {
        public string LoggerUserName
        {
            get;
            set;
        }

        public HwPacketType PacketType
        {
            get;
            set;
        }

        public pktBase()
        {
            // XmlSerializer also runs this constructor when decoding, so the local current user is
            // the default until a LoggerUserName read from the XML replaces it.
            LoggerUserName = (GlobalData.CurrentUser == null ? "" : GlobalData.CurrentUser.UserName) ?? "";
        }
    }
}
