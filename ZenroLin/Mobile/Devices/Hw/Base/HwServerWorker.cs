/*
 * Serves one connected client on a background thread that the constructor starts. The thread
 * gathers incoming bytes, cuts them into frames, decodes each payload into a packet and dispatches
 * it. Action packets start or stop the barcode reader, barcode imager or imager of the shared
 * provider, and a process-id packet is answered with this process's id. Device results arrive
 * later through the callbacks hooked at start and go back to the same client as Completed packets.
 * When the client disconnects, the thread closes the connection.
 */
using System;
using System.Linq;
using System.Text;
using ZenroLin.Mobile.Devices.Hw.Base.packets;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

namespace ZenroLin.Mobile.Devices.Hw.Base
{
    public class HwServerWorker
    {
        /// <summary>
        /// The accepted connection; the receive loop reads from it, and every handler and callback
        /// writes its reply to it.
        /// </summary>
        protected TcpClient client;
        protected IHardwareProvider hwProvider;
        /// <summary>
        /// Set to the current time at the end of every receive pass, whether or not bytes arrived.
        /// </summary>
        private DateTime lastPacket = DateTime.MinValue;

        /// <summary>
        /// Holds bytes not yet consumed as frames; it starts empty, grows by appending, and is
        /// replaced by its unconsumed tail each time a frame or a stray byte is removed.
        /// </summary>
        private byte[] data = new byte[0];

        #region Misc
        Logger logger;
        #endregion

        public HwServerWorker(TcpClient client, IHardwareProvider hwProvider)
        {
            this.client = client;
            this.hwProvider = hwProvider;
            logger = new Logger();
            ThreadStart();
        }

        #region Handlers
        /// <summary>
        /// Hooked as the reader's callback when scanning starts. Each decoded barcode goes to the
        /// client as an unrequested Completed packet with the barcode type in PayloadMeta. It runs
        /// on whatever thread the reader calls it from and shares the socket with the receive loop.
        /// </summary>
        protected void OnBarcode(byte[] payload, string barcodeType)
        {
            try
            {
                pktAction pAct = new pktAction()
                {
                    Action = ActionType.Barcode,
                    IsAck = false,
                    Payload = payload,
                    PayloadMeta = barcodeType,
                    Status = ActionStatus.Completed
                };
                PacketHelper.PacketSend(client, pAct, false);
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "OnBarcode");
            }
        }

        /// <summary>
        /// Handles a barcode action and sends the same packet back as the reply. Start shows the
        /// caption on the scan form, hooks OnBarcode and starts scanning; if scanning fails to
        /// start, the reply's Status becomes Stop, so the client learns that nothing is running.
        /// Stop ends scanning, and both cases set IsAck. Any other status is echoed back as it was
        /// received.
        /// </summary>
        protected void ProcessBarcode(pktAction pAct)
        {
            try
            {
                switch (pAct.Status)
                {
                    case ActionStatus.Start:
                        hwProvider.ScanForm.Feedback = pAct.Caption;
                        hwProvider.BarcodeReader.OnBarcode = OnBarcode;
                        if (!hwProvider.BarcodeReader.StartScanning())
                            pAct.Status = ActionStatus.Stop;
                        pAct.IsAck = true;
                        break;
                    case ActionStatus.Stop:
                        hwProvider.BarcodeReader.StopScanning();
                        pAct.IsAck = true;
                        break;
                }
                PacketHelper.PacketSend(client, pAct, false);
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ProcessBarcode");
            }
        }

        /// <summary>
        /// Sends each preview image from the barcode imager as JPEG bytes; a null image gives an
        /// empty payload rather than being skipped. The stream is disposed in finally even when
        /// encoding or sending fails.
        /// </summary>
        protected void OnBarcodeImage(System.Drawing.Image img)
        {

            System.IO.MemoryStream ms = null;

            try
            {
                ms = new System.IO.MemoryStream();

                if (img != null)
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                ms.Position = 0;

                pktAction pAct = new pktAction()
                {
                    Action = ActionType.BarcodeImager,
                    IsAck = false,
                    Payload = ms.ToArray(),
                    PayloadMeta = string.Empty,
                    Status = ActionStatus.Completed
                };
                PacketHelper.PacketSend(client, pAct, false);

            }
            catch (Exception ex)
            {
                logger.Exception(ex, "OnBarcodeImage");
            }
            finally
            {
                if (ms != null)
                {
                    ms.Dispose();
                    ms = null;
                }
            }
        }

        /// <summary>
        /// Follows the same Start/Stop reply scheme as ProcessBarcode for the barcode imager
        /// preview. A failed StartPreview turns the echoed Status into Stop, and images then arrive
        /// through OnBarcodeImage.
        /// </summary>
        protected void ProcessBarcodeImager(pktAction pAct)
        {
            try
            {
                switch (pAct.Status)
                {
                    case ActionStatus.Start:
                        hwProvider.ScanForm.Feedback = pAct.Caption;
                        hwProvider.BarcodeImager.OnImage = OnBarcodeImage;
                        if (!hwProvider.BarcodeImager.StartPreview())
                            pAct.Status = ActionStatus.Stop;
                        pAct.IsAck = true;
                        break;
                    case ActionStatus.Stop:
                        hwProvider.BarcodeImager.StopPreview();
                        pAct.IsAck = true;
                        break;
                }
                PacketHelper.PacketSend(client, pAct, false);
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ProcessBarcodeImager");
            }
        }

        /// <summary>
        /// Sends the file name rather than the image bytes, with IsFileName set so the receiver
        /// reads the payload as a path. ASCII encoding turns any non-ASCII character in the name
        /// into '?'.
        /// </summary>
        protected void OnImagerImage(string fileName)
        {
            try
            {
                pktAction pAct = new pktAction()
                {
                    Action = ActionType.Imager,
                    IsAck = false,
                    Payload = System.Text.Encoding.ASCII.GetBytes(fileName),
                    PayloadMeta = string.Empty,
                    Status = ActionStatus.Completed,
                    IsFileName = true
                };
                PacketHelper.PacketSend(client, pAct, false);

            }
            catch (Exception ex)
            {
                logger.Exception(ex, "OnImagerImage");
            }
        }

        /// <summary>
        /// Follows the same scheme for the imager; TimestampImage from the request is passed to
        /// StartPreview, and results return through OnImagerImage.
        /// </summary>
        protected void ProcessImager(pktAction pAct)
        {
            try
            {
                switch (pAct.Status)
                {
                    case ActionStatus.Start:
                        hwProvider.ScanForm.Feedback = pAct.Caption;
                        hwProvider.Imager.OnImagerImage = OnImagerImage;
                        if (!hwProvider.Imager.StartPreview(pAct.TimestampImage))
                            pAct.Status = ActionStatus.Stop;
                        pAct.IsAck = true;
                        break;
                    case ActionStatus.Stop:
                        hwProvider.Imager.StopPreview();
                        pAct.IsAck = true;
                        break;
                }
                PacketHelper.PacketSend(client, pAct, false);
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ProcessImager");
            }
        }
        #endregion

        /// <summary>
        /// Decodes the payload according to the type in the frame header and dispatches it.
        /// PacketDecode returns null for types it has no case for, so those frames are dropped. XML
        /// that fails to deserialize throws and is logged here, so one bad frame does not end the
        /// receive loop. Actions with an unhandled Action value get no reply.
        /// </summary>
        protected virtual bool ProcessPacket(HwPacketType pktType, byte[] xml)
        {
            try
            {
                pktBase pkt = PacketHelper.PacketDecode(pktType, xml);
                if (pkt != null)
                {
                    switch (pktType)
                    {
                        case HwPacketType.Action:
                            pktAction pAct = pkt as pktAction;
                            switch (pAct.Action)
                            {
                                case ActionType.Barcode:
                                    #region Barcode
                                    ProcessBarcode(pAct);
                                    #endregion
                                    break;
                                case ActionType.BarcodeImager:
                                    #region Barcode Imager
                                    ProcessBarcodeImager(pAct);
                                    #endregion
                                    break;
                                case ActionType.Imager:
                                    #region Imager
                                    ProcessImager(pAct);
                                    #endregion
                                    break;
                            }
                            break;
                        case HwPacketType.ProcessId:
                            // Reuses the decoded packet, or a new one if the cast yields null, and
                            // fills in this process's id before sending it back.
                            pktProcessId pktProcId = pkt as pktProcessId ?? new pktProcessId();
                            pktProcId.ProcessId = Process.GetCurrentProcess().Id;
                            PacketHelper.PacketSend(client, pktProcId, false);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ProcessPacket");
            }
            return false;
        }

#region Thread

        /// <summary>
        /// Same stop protocol as HwServer: the loop sets threadRunning while it is alive, and
        /// ThreadStop clears threadMustRun.
        /// </summary>
        private bool threadRunning = false;
        private bool threadMustRun = false;
        private Thread thMain = null;

        /// <summary>
        /// Receive loop. It accumulates bytes in data and extracts at most one frame per pass.
        /// moreData forces another pass without new input after a byte is dropped or a frame is
        /// taken, so resynchronisation continues and buffered frames are parsed. The loop ends
        /// when the client disconnects.
        /// </summary>
        private void ThreadMain()
        {
            #region Inits
            threadRunning = true;
            DateTime keepAlive = DateTime.MinValue;
            bool moreData = false;
            #endregion
            #region Cycle
            while (threadMustRun)
            {
                try
                {
                    #region Receive data
                    // Enters when bytes are waiting or an earlier pass left work in data;
                    // otherwise the socket is checked for a disconnect below.
                    if ((client.Client.Available > 0) || moreData)
                    {
                        if (client.Client.Available > 0)
                        {
                            // Reads exactly the bytes reported as available and appends them to
                            // data; for example, 4 buffered bytes plus 12 received give a 16-byte
                            // buffer with the new bytes at offsets 4 to 15.
                            byte[] buffIn = new byte[client.Client.Available];
                            int recLen = client.Client.Receive(buffIn, 0, buffIn.Length, SocketFlags.None);

                            int newLen = data.Length + recLen;
                            int oldLength = data.Length;
                            Array.Resize(ref data, newLen);
                            Array.Copy(buffIn, 0, data, oldLength, recLen);
                        }
                        // Needs at least the 10-byte header, so a frame with an empty payload is
                        // taken as soon as it is complete.
                        if (data.Length >= 10)
                        {
                            int dataOfs = 0;
                            // Requests must start with HWRQ. The || stops at the first mismatch,
                            // but in the else branch all four tests ran, so dataOfs is 4 there.
                            if ((data[dataOfs++] != 'H') || (data[dataOfs++] != 'W') || (data[dataOfs++] != 'R') || ((data[dataOfs++] != 'Q')))
                            {
                                #region Drop 1 byte, it isnt signature
                                // Drops one byte per pass and rescans, which skips garbage before
                                // a frame; with the 10 ms sleep, 100 stray bytes take about a
                                // second to clear.
                                byte[] rest = new byte[data.Length - 1];
                                Array.Copy(data, 1, rest, 0, rest.Length);
                                data = rest;
                                moreData = true;
                                #endregion
                            }
                            else
                            {
                                #region Process packet
                                HwPacketType pktType = HwPacketType.Unknown;
                                // After the signature, the header holds a 2-byte little-endian
                                // packet type at offsets 4 and 5, then a 4-byte little-endian
                                // payload length at offsets 6 to 9.
                                pktType = (HwPacketType)(ushort)(data[dataOfs++] | (data[dataOfs++] << 8));
                                uint payLoadLength = 0;
                                // For example, length bytes 2C 01 00 00 give 0x2C + 0x01 * 256 =
                                // 300, so the whole frame is 310 bytes.
                                payLoadLength = (uint)(data[dataOfs++] | (data[dataOfs++] << 8) | (data[dataOfs++] << 16) | (data[dataOfs++]) << 24);
                                // Waits for the full payload; while bytes are missing, moreData is
                                // cleared and the loop idles until more arrive.
                                if (data.Length >= (payLoadLength + 10))
                                {

                                    byte[] pktData = new byte[payLoadLength];
                                    Array.Copy(data, 10, pktData, 0, pktData.Length);

                                    // Keeps whatever follows this frame, and parses it on the next
                                    // pass even when no new bytes arrive.
                                    byte[] rest = new byte[data.Length - payLoadLength - 10];
                                    if (rest.Length > 0)
                                        Array.Copy(data, payLoadLength + 10, rest, 0, rest.Length);
                                    data = rest;
                                    moreData = true;

                                    // The frame is removed from data before processing, so it
                                    // cannot be parsed a second time.
                                    ProcessPacket(pktType, pktData);

                                }
                                else
                                    moreData = false;
                                #endregion
                            }
                        }
                        else
                            moreData = false;
                    }
                    else
                    {
                        moreData = false;
                        // Readable with nothing to read: the client has closed its end.
                        if (client.Client.Poll(0, SelectMode.SelectRead) && (client.Client.Available == 0))
                            threadMustRun = false;
                    }

                    lastPacket = DateTime.Now;
                    #endregion
                }
                catch (Exception ex)
                {
                    // Clearing moreData after an error makes the loop wait for new bytes before it
                    // parses data again.
                    moreData = false;
                    logger.Exception(ex, "ThreadMain");
                }

                // With one frame at most per pass and a 10 ms sleep, the loop takes roughly 100
                // frames per second at most.
                Thread.Sleep(10);

                if ((DateTime.Now - keepAlive).TotalMilliseconds > 200)
                {
                    // keepAlive starts at MinValue, so the first pass already calls DoEvents;
                    // after that it runs once more than 200 ms have passed.
                    Application.DoEvents();
                    keepAlive = DateTime.Now;
                }
            }
            #endregion

            // Reached once threadMustRun is cleared, either on disconnect or by ThreadStop.
            client.Close();
            threadRunning = false;

        }


       /// <summary>
       /// The loop runs until the client disconnects; the connection is then closed.
       /// </summary>
       private bool ThreadStart()
        {
            try
            {
                // On a new worker thMain is null, so this stop call has nothing to wait for.
                ThreadStop();

                threadRunning = false;
                threadMustRun = true;
                thMain = new Thread(ThreadMain);
                thMain.IsBackground = true;
                thMain.Start();
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ThreadStart");
            }

            return false;
        }

       /// <summary>
       /// Clears threadMustRun, then polls every 10 ms for up to 30 seconds for the loop to finish
       /// before aborting it. When the loop ends normally, it closes the client itself.
       /// </summary>
       private void ThreadStop()
        {
            try
            {
                threadMustRun = false;

                if (thMain != null)
                {
                    if (threadRunning)
                    {
                        DateTime stopStarted = DateTime.Now;
                        do
                        {
                            if ((DateTime.Now - stopStarted).TotalSeconds > 30d)
                            {
                                thMain.Abort();
                                break;
                            }
                            Thread.Sleep(10);
                        }
                        while (threadRunning);
                    }
                    thMain = null;
                }
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "ThreadStop");
            }
        }

#endregion

    }
}
