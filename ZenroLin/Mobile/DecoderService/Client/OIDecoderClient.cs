/*
 * Sends XML-serialized requests over a loopback TCP connection to a local decoder helper process,
 * waits for the matching reply, and starts and tracks that helper. Each public decode call first
 * runs ServiceRun, which probes the helper with ProcessGetId and launches it if it does not
 * answer. sendRequest then frames the packet with a ten-byte header (signature, little-endian
 * type, little-endian length), opens a fresh connection and stores it in the client field.
 * WaitReply polls that same field until a whole reply frame is buffered or the timeout passes. The
 * helper process and the busy form are static and shared by every instance, while the connection
 * belongs to one instance.
 */
using System;
using ZenroLin.Mobile.DecoderService.Types;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using ZenroLin.Mobile.Core.Data.Hardware;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using ZenroLin.Exceptions;
using System.Windows.Forms;

namespace ZenroLin.Mobile.DecoderService.Client
{
    public class OIDecoderClient : IDisposable
    {
        /// <summary>
        /// Fixed port that sendRequest connects to on 127.0.0.1.
        /// </summary>
        const int serverPort = 8091;
        /// <summary>
        /// Connection opened by the latest sendRequest; WaitReply reads from it, and closes and
        /// clears it on timeout.
        /// </summary>
        TcpClient client;

        /// <summary>
        /// Polls the socket every 10 ms and appends whatever has arrived to rxbuf until a full
        /// reply frame is present, then returns the parsed payload. It returns null at once when
        /// there is no connection, and returns null after waitTimeout seconds (30) without a
        /// complete frame.
        /// </summary>
        OIDecoderPacket WaitReply()
        {
            if (client == null)
                return null;

            var recheckBuffer = false;
            var loop = false;

            // Taken once, so the timeout limits the total wait, not the time since the last
            // received byte.
            var timeStart = DateTime.Now;

            //Byte buffer for storing the response bytes.

            byte[] rxbuf = new byte[0];

            // The loop ends only by returning a parsed packet or by the timeout break below.
            while (!loop)
                {
                // Once recheckBuffer is set, this branch runs even when no new data is waiting, so the
                // buffered bytes are checked again.
                if (client.Client.Available > 0 || recheckBuffer)
                    {
                    if (client.Client.Available > 0)
                        {
                        byte[] data = new byte[client.Client.Available];

                        Int32 bytes = client.Client.Receive(data, 0, data.Length, SocketFlags.None);

                        int size = rxbuf.Length + bytes;
                        int lenRxbuf = rxbuf.Length;

                        Array.Resize(ref rxbuf, size);

                        Array.Copy(data, 0, rxbuf, lenRxbuf, data.Length);
                        }

                    // The header is ten bytes: four signature bytes, two type bytes and four
                    // length bytes.
                    if (rxbuf.Length > 10)
                        {
                        int i = 0;

                        // Reply frames start with the four bytes "OIRE"; requests use "OIRQ", so
                        // the helper's replies are told apart by the fourth byte. A buffer that
                        // does not start with the signature loses one byte and is checked again,
                        // so stray bytes before a reply are skipped.
                        if (rxbuf[i++] != 'O' || rxbuf[i++] != 'I' || rxbuf[i++] != 'R' || rxbuf[i++] != 'E')
                            {
                            //Wrong signature, cutting first byte
                            byte[] newRxBuf = new byte[rxbuf.Length - 1];

                            Array.Copy(rxbuf, 1, newRxBuf, 0, newRxBuf.Length);

                            rxbuf = newRxBuf;
                            recheckBuffer = true;
                            continue;
                            }

                        IOPacketType type = 0;

                        // The type is little-endian, low byte first; bytes 0x02, 0x00 give type 2.
                        type = (IOPacketType)(ushort)(rxbuf[i++] | (rxbuf[i++] << 8));

                        uint packetSize = 0;

                        // The length is little-endian too; bytes 0x10, 0x01, 0x00, 0x00 give a
                        // payload of 272 bytes.
                        packetSize = (uint)((rxbuf[i++] | (rxbuf[i++] << 8) | (rxbuf[i++] << 16)) | (rxbuf[i++] << 24));

                        // The whole frame must be buffered before parsing; a 272-byte payload
                        // needs at least 282 bytes in rxbuf, otherwise the loop keeps reading.
                        if ((uint)rxbuf.Length >= packetSize + 10)
                            {
                            byte[] bytes = new byte[packetSize];

                            // The payload starts right after the header; any bytes buffered past
                            // this frame are dropped when the method returns.
                            Array.Copy(rxbuf, 10, bytes, 0, bytes.Length);

                            return OIPacketHelper.ParsePacket(type, bytes);
                            }
                        }
                    }
                else
                    Thread.Sleep(10);

                if ((DateTime.Now - timeStart).TotalSeconds > waitTimeout)
                    break;
                }

            // After a timeout the connection is closed and the field cleared, so later WaitReply
            // calls on this instance return null until sendRequest connects again. Errors from
            // closing are ignored.
            try
            {
            if (client != null)
                client.Client.Close();

            client = null;

            }
            catch (Exception x)
                {
                }

            return null;
            }

        /// <summary>
        /// Serializes the packet with an XmlSerializer for its runtime type, puts the header in
        /// front and sends it all in one Send. Returns the connected client, or null on any
        /// failure, with the field also left null so the following WaitReply returns null without
        /// waiting.
        /// </summary>
        TcpClient sendRequest(OIDecoderPacket packet)
        {
            MemoryStream ss = null;

            try
                {
                ss = new MemoryStream();

                XmlSerializer serializer = new XmlSerializer(packet.GetType());

                //Write our object graph to the stream

                serializer.Serialize(ss, packet);

                ss.Position = 0;

                // Room for the header is kept at the front, and the XML is copied in after it at
                // offset 10.
                byte[] bytes = new byte[10 + ss.Length];

                Array.Copy(ss.ToArray(), 0, bytes, 10, (int)ss.Length);

                int len = 0;

                //Signal
                bytes[len++] = (byte)'O';
                bytes[len++] = (byte)'I';
                bytes[len++] = (byte)'R';
                bytes[len++] = (byte)'Q';

                //Type
                bytes[len++] = (byte)((ushort)packet.PacketType & 0xff);
                bytes[len++] = (byte)(((ushort)packet.PacketType >> 8) & 0xff);

                uint length = (uint)ss.Length;

                //Length
                bytes[len++] = (byte)(length & 0xff);
                bytes[len++] = (byte)((length >> 8) & 0xff);
                bytes[len++] = (byte)((length >> 16) & 0xff);
                bytes[len++] = (byte)((length >> 24) & 0xff);

                // Each request closes the previous connection, opens a new loopback one and
                // replaces the field. WaitReply reads its reply from this same field, so
                // sendRequest and WaitReply must be called in pairs on one instance.
                if (client != null)
                    client.Close();

                client = new TcpClient();
                client.Connect(new IPEndPoint(new IPAddress(new Byte[] { 127, 0, 0, 1 }), serverPort));

                client.NoDelay = true;
                client.Client.Send(bytes, 0, bytes.Length, SocketFlags.None);

                return client;                
                }
            catch (Exception x)
                {
                client = null;
                }
            finally
                {
                // The memory stream is disposed whether or not the connect and send succeeded.
                if (ss != null)
                    ss.Dispose();
                }

            return null;
            }

        /// <summary>
        /// Seconds WaitReply waits for a reply before giving up.
        /// </summary>
        int waitTimeout = 30;

        /// <summary>
        /// Makes sure the helper is running, sends the request bytes in a barcode packet, and
        /// returns true only when a reply of that packet type carries a non-null Credential. On
        /// every other outcome credential is null.
        /// </summary>
        public bool SaDlVlDecode (byte[] request, out OICredBase credential)
            {
            ServiceRun();

            credential = null;
            OIDecodePacketBarcode packet = new OIDecodePacketBarcode() { Request = request, Credential = null };

            sendRequest (packet);

            var result = WaitReply () as OIDecodePacketBarcode;

            if (result == null)
                return false;

            credential = result.Credential;

            if (credential == null)
                return false;

            return true;
            }

        /// <summary>
        /// Encodes the bitmap as PNG in memory and passes those bytes to the byte-array overload.
        /// </summary>
        public bool AnprDecode(System.Drawing.Bitmap bmp, out OIPlates plates)
            {
            MemoryStream ms = new MemoryStream();

            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

            byte[] bytes = ms.ToArray();

            ms.Dispose();

            return AnprDecode(bytes, out plates);
            }

        /// <summary>
        /// Returns false without contacting the helper when the file does not exist; otherwise it
        /// reads the file's bytes and passes them on.
        /// </summary>
        public bool AnprDecode(String fileName, out OIPlates plates)
            {
            plates = null;

            if (!File.Exists(fileName))
                return false;
            
            FileStream stream = new FileStream (fileName, FileMode.Open, FileAccess.Read);
            
            byte[] bytes = new byte[stream.Length];

            stream.Read(bytes, 0, bytes.Length);

            stream.Close();
            
            return AnprDecode (bytes, out plates);
            }

        /// <summary>
        /// ServiceRun runs before the size check, so the helper may be started even for input that
        /// is then rejected as null or shorter than 100 bytes. A reply of the right type returns
        /// true even when its Result is null, so plates can be null on success.
        /// </summary>
        public bool AnprDecode(byte[] request, out OIPlates plates)
            {
            plates = null;

            ServiceRun();

            if (request == null || request.Length < 100)
                return false;
            
            OIDecoderPacketAnpr packet = new OIDecoderPacketAnpr() { Request = request, Result = null };

            sendRequest (packet);

            var result = WaitReply () as OIDecoderPacketAnpr;

            if (result == null)
                return false;

            plates = result.Result;

            return true;
            }

        /// <summary>
        /// Closes only this instance's connection; the static helper process and the busy form are
        /// left as they are.
        /// </summary>
        public void Dispose()
            {
            if (client != null)
                {
                try 
                    {
                    client.Close ();
                    }
                catch (Exception x) {}

                client = null;
                }
            }

        /// <summary>
        /// Does not call ServiceRun, so ServiceRun can use it to probe whether the helper answers.
        /// A failed connect makes it return false at once, while a connection with no reply can
        /// take up to waitTimeout seconds.
        /// </summary>
        public bool ProcessGetId(out int processId)
            {
            processId = -1;

            OIDecoderPacketProcessId packet = new OIDecoderPacketProcessId();

            sendRequest(packet);

            var result = WaitReply () as OIDecoderPacketProcessId;

            if (result == null)
                return false;

            processId = result.ProcessId;

            return true;
            }

        /// <summary>
        /// Shared by all instances; the Process object for the helper that ServiceRun last attached
        /// to or started.
        /// </summary>
        static Process decoderProcess;

        /// <summary>
        /// Returns true when a tracked helper answers a probe and has not exited; otherwise it
        /// starts the helper and returns whether a Process object was kept. With nothing tracked,
        /// it first asks an already running helper for its id and attaches to that process.
        /// </summary>
        public static bool ServiceRun()
            {
            // Shows the busy form, launches the helper executable from this assembly's directory,
            // then probes it once a second for about 40 seconds plus the time each probe takes.
            // The result depends only on whether a Process object remains, not on whether a probe
            // succeeded.
            Func<bool> startServer = 
                () => 
                {
                ShowBusy (true);

                // Disposing releases the old Process object; the process it refers to is not
                // stopped.
                if (decoderProcess != null)
                    {
                    decoderProcess.Dispose ();
                    decoderProcess = null;
                    }

                if (decoderProcess == null)
                    {
                    String wd = Path.GetDirectoryName(typeof(OIDecoderClient).Assembly.ManifestModule.FullyQualifiedName);

                    String exePath = Path.Combine (wd, "ZenroLin.Mobile.DecoderService.exe");

                    decoderProcess = new Process() 
                        { 
                        StartInfo = new ProcessStartInfo() 
                            { 
                            Arguments = String.Empty, 
                            FileName = exePath, 
                            UseShellExecute = true,
                            Verb = String.Empty, 
                            WorkingDirectory = wd 
                            }
                        };

                    try 
                        {
                        // When Start reports that no new process was started, the object is
                        // dropped, the probes still run, and startServer then returns false.
                        if (!decoderProcess.Start ())
                            {
                            decoderProcess.Dispose();
                            decoderProcess = null;
                            }
                        
                        int pId = 0;
                        OIDecoderClient c = new OIDecoderClient ();
                        DateTime start = DateTime.Now;
                        
                        while (!c.ProcessGetId (out pId))
                            {
                            Thread.Sleep (1000);

                            if ((DateTime.Now - start).TotalSeconds > 40)
                                break;
                            }

                        c.Dispose ();
                        }
                    catch (Exception x) 
                        {
                        if (decoderProcess != null)
                            {
                            decoderProcess.Dispose();
                            decoderProcess = null;
                            }
                        }
                    }

                ShowBusy (false);

                return decoderProcess != null;
                };

            if (decoderProcess == null)
                {
                OIDecoderClient c = new OIDecoderClient();
                int pId = 0;
                bool result = c.ProcessGetId(out pId);
                c.Dispose();
                
                if (result)
                    {                
                    decoderProcess = Process.GetProcessById(pId);
                    }
                }

            if (decoderProcess == null)
                return startServer ();

            int processId = 0;

            OIDecoderClient client = new OIDecoderClient();

            // A second probe checks that the tracked helper still answers; if it does not, the
            // helper is started again.
            if (!client.ProcessGetId(out processId))
                return startServer ();

            client.Dispose();

            // A process that has exited is dropped and started again.
            if (decoderProcess.HasExited)
                {
                decoderProcess.Dispose();
                decoderProcess = null;

                return startServer ();
                }

            return true;
            }

        /// <summary>
        /// Created on the first busy call and then only shown or hidden afterwards.
        /// </summary>
        static Form frmLoading;

        /// <summary>
        /// Shows or hides a borderless, top-most, maximized form labeled as loading the driver.
        /// DoEvents lets it paint, because startServer keeps the calling thread busy while it
        /// waits. Errors are passed to ExceptionHandling.HandleException.
        /// </summary>
        static void ShowBusy(bool visible)
            {
            try
                {
                if (visible)
                    {
                    if (frmLoading == null)
                        {
                        frmLoading = new Form()
                            {
                            TopMost = true,
                            FormBorderStyle = FormBorderStyle.None,
                            WindowState = FormWindowState.Maximized
                            };

                        Label lb = new Label() 
                            { 
                            Parent = frmLoading, 
                            Dock = DockStyle.Fill,
                            Text = "Loading Hardware Driver..."
                            };

                        frmLoading.Show();
                        frmLoading.Refresh();
                        }

                    frmLoading.Visible = true;

                    Application.DoEvents();
                    }
                else
                    {
                    if (frmLoading == null)
                        return;

                    frmLoading.Visible = false;

                    Application.DoEvents();
                    }
                }
            catch (Exception x)
                {
                ExceptionHandling.HandleException(x, true);
                }
            }
        }
    }
