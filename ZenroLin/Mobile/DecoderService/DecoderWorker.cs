/*
 * Serves one client connection on its own thread: it reads bytes into a growing buffer, cuts
 * complete frames out of it, and answers each frame with a reply. A frame is a 4-byte ASCII tag
 * ("OIRQ" for requests, "OIRE" for replies), a 2-byte little-endian packet type, a 4-byte
 * little-endian payload length, then the XML payload. ProcessPacket parses the request by type,
 * calls ANPRDecode, SADlVl or reads the process id, and sendReply writes the answer back. The
 * connection is closed and the thread ends after 30 seconds with no incoming bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ZenroLin.Mobile.DecoderService.Types;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
namespace ZenroLin.Mobile.DecoderService
{
    public class DecoderWorker
    {
        /// <summary>
        /// Seconds without incoming data before the connection is closed.
        /// </summary>
        private const int packetTimeout = 30;
        private TcpClient client = null;
        private bool threadRunning = false;
        private bool threadMustRun = false;
        private Thread thMain = null;
        private Logger logger = null;
        /// <summary>
        /// Serializes the packet with an XmlSerializer for its runtime type and prepends the
        /// 10-byte header. For example, type 0x0102 with a 300-byte payload gives header bytes 4-5
        /// as 02 01 and bytes 6-9 as 2C 01 00 00.
        /// </summary>
        private void sendReply(OIDecoderPacket packet)
        {
            //create packet
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer ser = new XmlSerializer(packet.GetType());
                ser.Serialize(ms, packet);
                ms.Position = 0;
                // The first 10 bytes are left free for the header, which is written after the XML
                // is copied in behind it.
                byte[] buffer = new byte[10 + ms.Length];
                Array.Copy(ms.ToArray(), 0, buffer, 10, ms.Length);
                int idx = 0;
                buffer[idx++] = (byte)'O';
                buffer[idx++] = (byte)'I';
                buffer[idx++] = (byte)'R';
                buffer[idx++] = (byte)'E';
                buffer[idx++] = (byte)((ushort)packet.PacketType & 0xff);
                buffer[idx++] = (byte)(((ushort)packet.PacketType >> 8) & 0xff);
                uint pktl = (uint)ms.Length;
                buffer[idx++] = (byte)(pktl & 0xff);
                buffer[idx++] = (byte)((pktl >> 8) & 0xff);
                buffer[idx++] = (byte)((pktl >> 16) & 0xff);
                buffer[idx++] = (byte)((pktl >> 24) & 0xff);
                // NoDelay lets the reply go out at once, without Nagle batching.
                client.NoDelay = true;
                client.Client.Send(buffer, 0, buffer.Length, System.Net.Sockets.SocketFlags.None);
            }
        }
        /// <summary>
        /// Received bytes not yet consumed as frames; only the worker thread reads and replaces it.
        /// </summary>
        byte[] data = new byte[0];
        DateTime lastPacket = DateTime.Now;
        private void ProcessPacket(IOPacketType pkType, byte[] packet)
        {
            //process
            using (MemoryStream ms = new MemoryStream())
            {
                try
                {
                    // Sets the static Logger.UserName, which is shared by every Logger in the
                    // process, so the most recent request carrying a name decides the name for all
                    // workers.
                    Action<OIDecoderPacket> setLogger = (x) =>
                        {
                            if (x == null) return;
                            if (String.IsNullOrEmpty(x.LoggerUserName)) return;
                            Logger.UserName = x.LoggerUserName;
                        };
                    switch (pkType)
                    {
                        case IOPacketType.DecoderAnpr:
                            {
                                OIDecoderPacketAnpr anprPacket = (OIDecoderPacketAnpr)OIPacketHelper.ParsePacket(pkType, packet);
                                setLogger(anprPacket);
                                List<OIPlate> plates = null;
                                // A reply is always sent; plates is an empty list when no engine
                                // exists or nothing was found, so the client gets an empty array.
                                ANPRDecode.AnprDecode(anprPacket.Request, out plates);
                                OIDecoderPacketAnpr decodedPacket = new OIDecoderPacketAnpr()
                                {
                                    Request = null,
                                    Result = new OIPlates()
                                    {
                                        Plates = plates != null ? plates.ToArray() : new OIPlate[] { }
                                    }
                                };
                                sendReply(decodedPacket);
                            }
                            break;
                        case IOPacketType.DecoderBarcode:
                            {
                                OIDecodePacketBarcode request = (OIDecodePacketBarcode)OIPacketHelper.ParsePacket(pkType, packet);
                                setLogger(request);
                                OICredBase cred = null;
                                // cred stays null when decoding fails, and the reply is still sent
                                // with a null Credential.
                                SADlVl.Decode(request.Request, out cred);
                                OIDecodePacketBarcode result = new OIDecodePacketBarcode()
                                {
                                    Credential = cred
                                };
                                sendReply(result);
                            }
                            break;
                        case IOPacketType.DecoderProcessId:
                            {
                                OIDecoderPacketProcessId req = (OIDecoderPacketProcessId)OIPacketHelper.ParsePacket(pkType, packet);
                                setLogger(req);
                                // Replies with the operating-system id of this service process.
                                var res = new OIDecoderPacketProcessId() { ProcessId = Process.GetCurrentProcess().Id };
                                sendReply(res);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A parse or decode failure is logged and no reply is sent for that frame.
                    logger.Exception(ex, "ProcessPacket");
                }
            }
        }
        private void threadMain()
        {
            threadRunning = true;
            var clear = false;
            while (threadMustRun)
            {
                try
                {
                    // clear forces another pass with no new bytes when bytes are left over after a
                    // resync or after a frame was cut out.
                    if (client.Client.Available > 0 || clear)
                    {
                        clear = false;
                        if (client.Client.Available > 0)
                        {
                            //occumulate new bytes
                            byte[] checkData = new byte[client.Client.Available];//make sure we take all bytes
                            int received = client.Client.Receive(checkData, 0, checkData.Length, System.Net.Sockets.SocketFlags.None);
                            int newSize = data.Length + received;
                            int offsetDst = data.Length;
                            Array.Resize<byte>(ref data, newSize);
                            Array.Copy(checkData, 0, data, offsetDst, checkData.Length);
                        }
                        // Parsing starts only once more than the 10 header bytes are buffered.
                        if (data.Length > 10)
                        {
                            //check for OIRQ identifier
                            int idx = 0;
                            // If the buffer does not start with "OIRQ", one byte is dropped and
                            // the check repeats on the next pass, so the stream resyncs at the
                            // next tag.
                            if (data[idx++] != 'O' ||
                                data[idx++] != 'I' ||
                                data[idx++] != 'R' ||
                                data[idx++] != 'Q')
                            {
                                //invalid packet clean up bad data
                                byte[] buff = new byte[data.Length - 1];
                                Array.Copy(data, 1, buff, 0, buff.Length);
                                data = buff;
                                clear = true;
                                continue;
                            }
                            //read the packet type
                            IOPacketType pkType = 0;
                            // Packet type is little-endian: low byte first.
                            pkType = (IOPacketType)(((ushort)data[idx++]) | (data[idx++] << 8));
                            //read packet size
                            uint size = 0;
                            // Little-endian payload size; bytes 2C 01 00 00 give 300.
                            size = (uint)(data[idx++] | data[idx++] << 8 | data[idx++] << 16 | data[idx++] << 24);
                            // A size too large for one buffer with its header is treated like a
                            // bad tag: one byte is dropped to resync.
                            if (size > (uint)(int.MaxValue - 10))
                            {
                                //declared size cannot fit in a buffer, drop the header byte and resync
                                byte[] buff = new byte[data.Length - 1];
                                Array.Copy(data, 1, buff, 0, buff.Length);
                                data = buff;
                                clear = true;
                                continue;
                            }
                            // Compared as long so size + 10 cannot overflow; a 300-byte payload
                            // needs at least 310 buffered bytes.
                            if ((long)data.Length >= (long)size + 10)
                            {
                                //we have a full packet
                                byte[] packet = new byte[size];
                                Array.Copy(data, 10, packet, 0, packet.Length);
                                byte[] rest = new byte[data.Length - 10 - size];
                                Array.Copy(data, 10 + size, rest, 0, rest.Length);
                                data = rest;
                                // Leftover bytes may already hold the next frame, so another pass
                                // runs without waiting for new data.
                                clear = data.Length > 0;
                                // Runs on this thread, so the next frame is not parsed until this
                                // reply has been sent.
                                ProcessPacket(pkType, packet);
                            }
                        }
                        // The timeout counts from the last pass that saw data or had leftover
                        // bytes (before any, from the worker's creation), not from the last
                        // complete frame.
                        lastPacket = DateTime.Now;
                    }
                    // Closing the client and clearing threadMustRun ends the loop; the worker is
                    // not restarted.
                    if ((DateTime.Now - lastPacket).TotalSeconds > packetTimeout)
                    {
                        client.Close();
                        threadMustRun = false;
                    }
                    Thread.Sleep(10);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop keeps running while threadMustRun holds.
                    logger.Exception(ex, "threadMain");
                }
            }
            threadRunning = false;
        }
        /// <summary>
        /// The thread starts immediately, so the caller does not need to keep a reference.
        /// </summary>
        public DecoderWorker(TcpClient client)
        {
            logger = new Logger();
            this.client = client;
            ThreadStart();
        }
        private bool ThreadStart()
        {
            try
            {
                ThreadStop();
                threadRunning = false;
                threadMustRun = true;
                thMain = new Thread(threadMain);
                thMain.Start();
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ThreadStart");
            }
            return false;
        }
        private void ThreadStop()
        {
            try
            {
                threadMustRun = false;
                if (thMain != null)
                {
                    if (threadRunning)
                    {
                        DateTime timeCheck = DateTime.Now;
                        while (threadRunning)
                        {
                            if ((DateTime.Now - timeCheck).TotalSeconds > 30)
                            {
                                thMain.Abort();
                                break;
                            }
                            Thread.Sleep(10);
                        }
                    }
                    thMain = null;
                }
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ThreadStop");
            }
        }
    }
}
