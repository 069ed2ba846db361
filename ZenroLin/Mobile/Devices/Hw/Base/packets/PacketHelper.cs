/*
 * Converts packets to and from the framed format used between a client and HwServerWorker. A frame
 * is a 4-byte signature (HWR plus Q for requests or E for replies), a 2-byte little-endian packet
 * type, a 4-byte little-endian payload length, and the packet serialized as XML. PacketDecode
 * rebuilds a packet from a payload whose header the caller has already parsed. PacketSend encodes
 * one frame and writes it to the client's socket.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Net.Sockets;

namespace ZenroLin.Mobile.Devices.Hw.Base.packets
{
    public static class PacketHelper
    {
        /// <summary>
        /// Unknown types fall through and return null. The finally block also runs after each
        /// return: it disposes the stream and, when a packet deserialized with a non-empty
        /// LoggerUserName, copies that name into Logger.UserName so later logged exceptions carry
        /// the client's user.
        /// </summary>
        public static pktBase PacketDecode(HwPacketType pktType, byte[] data)
        {
            MemoryStream ms = null;
            pktBase p = null;

            try
            {
                switch (pktType)
                {
                    case HwPacketType.Action:
                        #region Action
                        {
                            XmlSerializer xmlser = new XmlSerializer(typeof(pktAction));
                            ms = new MemoryStream(data);
                            p = (pktAction)xmlser.Deserialize(ms);
                            return p;
                        }
                        #endregion

                    case HwPacketType.ProcessId:
                        #region ProcessId
                        {
                            XmlSerializer xmlser = new XmlSerializer(typeof(pktProcessId));
                            ms = new MemoryStream(data);
                            p = (pktProcessId)xmlser.Deserialize(ms);
                            return p;
                        }
                        #endregion
                }
            }
            finally
            {
                if (ms != null)
                    ms.Dispose();
                if (p != null && !string.IsNullOrEmpty(p.LoggerUserName))
                    Logger.UserName = p.LoggerUserName;
            }

            return null;
        }

        public static byte[] PacketEncode(pktBase pkt, bool isReq)
        {
            MemoryStream ms = null;

            try
            {
                ms = new MemoryStream();
                XmlSerializer xmlser = new XmlSerializer(pkt.GetType());
                xmlser.Serialize(ms, pkt);
                ms.Position = 0;

                // The header is 10 bytes; for example, a 300-byte XML body gives a 310-byte frame
                // with length bytes 2C 01 00 00.
                byte[] buffOut = new byte[10 + ms.Length];
                int dataOfs = 0;

                buffOut[dataOfs++] = (byte)'H';
                buffOut[dataOfs++] = (byte)'W';
                buffOut[dataOfs++] = (byte)'R';
                // HwServerWorker accepts only Q, so replies sent with E are never parsed there as
                // requests.
                buffOut[dataOfs++] = (byte)(isReq ? 'Q' : 'E');

                buffOut[dataOfs++] = (byte)((ushort)pkt.PacketType & 0xff);
                buffOut[dataOfs++] = (byte)(((ushort)pkt.PacketType >> 8) & 0xff);

                uint pktLen = (uint)ms.Length;
                buffOut[dataOfs++] = (byte)(pktLen & 0xff);
                buffOut[dataOfs++] = (byte)((pktLen >> 8) & 0xff);
                buffOut[dataOfs++] = (byte)((pktLen >> 16) & 0xff);
                buffOut[dataOfs++] = (byte)((pktLen >> 24) & 0xff);

                Array.Copy(ms.ToArray(), 0, buffOut, 10, ms.Length);
                dataOfs += (int)ms.Length;

                return buffOut;
            }
            finally
            {
                if (ms != null)
                    ms.Dispose();
            }
        }

        public static void PacketSend(TcpClient cli, pktBase pkt, bool isReq)
        {
            byte[] buffOut = PacketEncode(pkt, isReq);
            cli.Client.Send(buffOut);
        }


    }
}
