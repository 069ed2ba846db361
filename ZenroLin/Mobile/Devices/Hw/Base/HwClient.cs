/*
 * Reads framed packets from the provider link on a background thread and dispatches unsolicited
 * scanner and imager results to the OnBarcode, OnBarcodeImagerImage and OnImagerImage handlers.
 * ThreadMain collects socket bytes into a buffer, splits off whole packets, decodes them and
 * enqueues them under a lock on packetQueue. When no command is waiting for a reply, it starts a
 * thread that drains the queue through ProcessAsyncPackets. ThreadStart and ThreadStop coordinate
 * the loop through the threadMustRun and threadRunning flags.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    using ZenroLin.Exceptions;
    using ZenroLin.Mobile.Configuration;
    using ZenroLin.Mobile.Devices.Hw.Base.packets;

    public partial class HwClient : IDisposable
    {
        /// <summary> Server Port </summary>
        private const int serverPort = 8092;

        /// <summary> Default timeout in seconds </summary>
        private int timeoutDefault = 10;

        /// <summary> Server Client Socket </summary>
        private TcpClient clientConnection;

        /// <summary>
        /// Set by ConnectionWaitReply; while true, decoded packets are left in the queue for the
        /// waiting command.
        /// </summary>
        private bool inCommandWaitReply;

        /// <summary>
        /// Shared between the reader thread, the dispatch threads and command callers; each access
        /// to its contents takes a lock on the queue itself.
        /// </summary>
        private Queue<pktBase> packetQueue = new Queue<pktBase>();

        /// <summary>
        /// Set by ThreadMain itself, so ThreadStop can tell when the loop has really ended.
        /// </summary>
        private bool threadRunning;

        /// <summary>
        /// Cleared by ThreadStop to ask the reader loop to finish its current pass and exit.
        /// </summary>
        private bool threadMustRun;

        private Thread thMain;

        /// <summary> Pheropheral Client Exe Name</summary>
        static string clientBaseExeName = string.Empty;

        /// <summary>UI Busy Icon</summary>
        static Form frmLoading = null;

        /// <summary>Hw Provider process</summary>
        static Process peripheralProcess = null;

        #region Processing Commands

        /// <summary>
        /// Runs on its own thread, once for each packet that arrives outside a command wait, so
        /// several drains can run at the same time.
        /// </summary>
        private void ProcessAsyncPackets()
        {
            try
            {
                // The queue is checked again under the lock, as another thread may have emptied it.
                while (this.packetQueue.Any())
                {
                    pktBase pkt = null;

                    lock (this.packetQueue)
                    {
                        // Other drain threads may empty the queue between the check and the lock,
                        // so null means nothing is left to take.
                        pkt = this.packetQueue.Any() ? this.packetQueue.Dequeue() : null;
                    }

                    // Packets that are not completed, non-ack pktAction results are dequeued and
                    // dropped here.
                    if ((pkt != null) && pkt is pktAction)
                    {
                        var pktAct = pkt as pktAction;

                        /// Ignore the ack part of Async packets
                        if (!pktAct.IsAck && pktAct.Action == ActionType.Barcode && pktAct.Status == ActionStatus.Completed)
                        {
                            /// Notify we got something
                            if (this.OnBarcode != null)
                            {
                                // The raw payload bytes and the PayloadMeta string are passed
                                // through unchanged.
                                this.OnBarcode(pktAct.Payload, pktAct.PayloadMeta);
                            }
                        }
                        else if (!pktAct.IsAck && pktAct.Action == ActionType.BarcodeImager && pktAct.Status == ActionStatus.Completed)
                        {
                            Image picture = null;
                            Image pictureCopy = null;
                            MemoryStream ms = null;

                            try
                            {
                                // The payload is treated as an encoded image file. It is copied
                                // into a second Bitmap so the stream and the first Bitmap can be
                                // disposed, because GDI+ keeps reading from the source stream
                                // while that bitmap is alive.
                                ms = new MemoryStream(pktAct.Payload);
                                picture = new Bitmap(ms);
                                pictureCopy = new Bitmap(picture);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandling.HandleException(ex);
                            }
                            finally
                            {
                                if (picture != null)
                                {
                                    picture.Dispose();
                                }
                                if (ms != null)
                                {
                                    ms.Dispose();
                                }
                            }
                            // When decoding failed, pictureCopy is still null and the handler
                            // receives null.
                            if (this.OnBarcodeImagerImage != null)
                            {
                                this.OnBarcodeImagerImage(pictureCopy);
                            }
                        }
                        else if (!pktAct.IsAck && pktAct.Action == ActionType.Imager && pktAct.Status == ActionStatus.Completed && pktAct.IsFileName)
                        {
                            // For imager results the payload carries an ASCII file name, and
                            // whitespace is trimmed from both ends.
                            var filename = Encoding.ASCII.GetString(pktAct.Payload, 0, pktAct.Payload.Length).Trim();

                            if (this.OnImagerImage != null)
                            {
                                this.OnImagerImage(filename);
                            }
                        }
                    }
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        #endregion Async / Sync Support Methods

        #region Server Client Threads

        private void ThreadMain()
        {
            this.threadRunning = true;
            // Holds received bytes that have not yet formed a whole packet, and persists across
            // loop passes.
            byte[] buf = new byte[0];
            // When set, the buffer is parsed again even if no new bytes have arrived.
            var moreData = false;

            /// start loop
            while (this.threadMustRun)
            {
                try
                {
                    //// status
                    if ((this.clientConnection != null) && (this.clientConnection.Client != null) && this.clientConnection.Client.Connected)
                    {
                        //// data to read?
                        if ((this.clientConnection.Client.Available > 0) || moreData)
                        {
                            if (this.clientConnection.Client.Available > 0)
                            {
                                // Reads exactly what the socket reports as available and appends
                                // it to the end of the buffer.
                                var received = new byte[this.clientConnection.Client.Available];
                                int receivedLength = this.clientConnection.Client.Receive(received, 0, received.Length, SocketFlags.None);
                                var newSize = buf.Length + receivedLength;
                                var oldLength = buf.Length;
                                Array.Resize(ref buf, newSize);
                                Array.Copy(received, 0, buf, oldLength, receivedLength);
                            }

                            //// max header + atleast some data
                            if (buf.Length > 10)
                            {
                                int pos = 0;
                                //// HWRE = check
                                if ((buf[pos++] != 72) || (buf[pos++] != 87) || (buf[pos++] != 82) || (buf[pos++] != 69))
                                {
                                    // On a marker mismatch one byte is dropped and the loop goes
                                    // straight on to rescan, skipping the sleep, until the stream
                                    // lines up with a marker again.
                                    var rest = new byte[buf.Length - 1];
                                    Array.Copy(buf, 1, rest, 0, rest.Length);
                                    buf = rest;
                                    moreData = true;

                                    continue;
                                }

                                HwPacketType packetType = HwPacketType.Unknown;

                                // Little-endian: the bytes 03 00 give 3, which is
                                // HwPacketType.Action.
                                packetType = (HwPacketType)(ushort)(buf[pos++] + (buf[pos++] << 8));

                                // The body length is a little-endian uint32 at offsets 6 to 9.
                                uint len = 0;

                                ////uint32 class length
                                len = (uint)(buf[pos++] + (buf[pos++] << 8) + (buf[pos++] << 16) + (buf[pos++] << 24));

                                /// check
                                if (buf.Length >= len + 10)
                                {
                                    /// Packet Body
                                    var pktBuf = new byte[len];
                                    // A whole packet is taken only once the buffer holds the
                                    // header plus the body. For example, with len 5 a 15-byte
                                    // buffer gives a 5-byte body and leaves no remainder. With
                                    // fewer bytes the packet stays buffered until more data
                                    // arrives.
                                    Array.Copy(buf, 10, pktBuf, 0, pktBuf.Length);

                                    //// Data MOD-removal
                                    var rest = new byte[buf.Length - len - 10];

                                    if (rest.Length > 0)
                                    {
                                        Array.Copy(buf, len + 10, rest, 0, rest.Length);
                                    }

                                    buf = rest;
                                    // Parses what follows on the next pass even when no new
                                    // bytes arrive.
                                    moreData = true;

                                    //// Decode
                                    var packetIn = PacketHelper.PacketDecode(packetType, pktBuf);
                                    lock (this.packetQueue)
                                    {
                                        this.packetQueue.Enqueue(packetIn);
                                    }
                                    // During a command wait no drain thread is started, so the
                                    // reply stays queued for ConnectionWaitReply.
                                    if (!this.inCommandWaitReply)
                                    {
                                        var pktTh = new Thread(ProcessAsyncPackets);
                                        pktTh.Start();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandling.HandleException(ex);
                }

                // Each pass sleeps 10 ms, so an idle link is polled about 100 times a second.
                Thread.Sleep(10);
            }

            // Cleared only after the loop exits, which is what ThreadStop's wait loop watches for.
            this.threadRunning = false;
        }

        /// <summary>
        /// Any earlier reader loop is stopped first, so each instance runs at most one ThreadMain.
        /// The method returns false in every case.
        /// </summary>
        private bool ThreadStart()
        {
            try
            {
                this.ThreadStop();

                this.threadRunning = false;
                this.threadMustRun = true;
                this.thMain = new Thread(this.ThreadMain);
                this.thMain.Start();
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }

            return false;
        }

        private void ThreadStop()
        {
            try
            {
                this.threadMustRun = false;

                /// stop existing thread
                if (this.thMain != null)
                {
                    //// Check if thread is running
                    if (this.threadRunning)
                    {
                        // Waits up to 30 s for the loop to notice threadMustRun and clear
                        // threadRunning; after that the thread is aborted.
                        DateTime dt = DateTime.Now;

                        //// Wait for it to HALT
                        while (this.threadRunning)
                        {
                            /// wait 30s
                            if ((DateTime.Now - dt).TotalSeconds > 30)
                            {
                                this.thMain.Abort();
                                break;
                            }
                            Thread.Sleep(10);
                        }
                    }
                    // The reference is dropped even after an abort, so a later ThreadStart creates
                    // a new thread.
                    this.thMain = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex);
            }
        }

        #endregion Server Clientthreads
    }
}
