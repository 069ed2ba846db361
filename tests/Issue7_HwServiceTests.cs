/*
 * Exercises HwClient against the hardware service on loopback port 8092. Some tests use the real
 * service program started by HwClient.ServiceRun; others use an in-process HoneywellHwServer, raw
 * TcpClient connections writing frames by hand, or TcpListener threads that play the service. The
 * constructor waits up to three minutes for the port to be free and fails otherwise. Dispose asks
 * whatever answers for its process id and kills it only when its /proc command line names the
 * service program in this bin/. Frames read here have a 10-byte header: a 4-character ASCII tag,
 * the packet type as a little-endian 16-bit value in bytes 4 and 5, and the body length as an
 * Int32 at byte 6.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZenroLin.Mobile.Configuration;
using ZenroLin.Mobile.Devices.Honeywell.Hw;
using ZenroLin.Mobile.Devices.Hw.Base;
using ZenroLin.Mobile.Devices.Hw.Base.packets;

namespace ZenroLin.Mobile.Tests
{
    /// <summary>
    /// The hardware service (020, ZenroLin.Mobile.Devices.Honeywell.Hw.exe) as the device controls
    /// use it through HwClient. Another worktree may run the service on the same port: each test
    /// waits for the port to be free, and ends only the service it started from this bin/.
    /// </summary>
    public class Issue7_HwServiceTests : IDisposable
    {
        /// <summary>
        /// Folder of the assembly holding HwClient; the service program is matched by its full path
        /// in this folder.
        /// </summary>
        static readonly string bin = Path.GetDirectoryName(typeof(HwClient).Assembly.Location);

        /// <summary>
        /// Opens the protected cmdGetProcessId to the tests, built with the same empty string as
        /// every client in this class.
        /// </summary>
        class ProbeClient : HwClient
        {
            public ProbeClient() : base(string.Empty) { }

            public bool ProcessId(out int pid)
            {
                return cmdGetProcessId(out pid, true);
            }
        }

        public Issue7_HwServiceTests()
        {
            // Polls once a second, and fails the test if port 8092 is still bound after three
            // minutes.
            var waitUntil = DateTime.Now.AddMinutes(3);
            while (!PortFree())
            {
                Assert.True(DateTime.Now < waitUntil, "127.0.0.1:8092 stays busy");
                Thread.Sleep(1000);
            }
        }

        public void Dispose()
        {
            int pid;
            // The probe is disposed before the process is looked at; when nothing answers, no
            // service runs and there is nothing to end.
            using (var probe = new ProbeClient())
                if (!probe.ProcessId(out pid))
                    return;
            // Reads the Linux /proc command line, so a service started from another folder is left
            // running.
            if (!File.ReadAllText("/proc/" + pid + "/cmdline").Contains(Path.Combine(bin, "ZenroLin.Mobile.Devices.Honeywell.Hw.exe")))
                return;
            using (var p = Process.GetProcessById(pid))
            {
                p.Kill();
                // Waits up to 10 s for the killed process to end before the next test begins.
                p.WaitForExit(10000);
            }
        }

        /// <summary>
        /// Binds 8092 on loopback as a test: a successful Start means no other listener holds the
        /// port, and the finally block stops the listener either way so the check leaves the port
        /// free.
        /// </summary>
        static bool PortFree()
        {
            var listener = new TcpListener(IPAddress.Loopback, 8092);
            try
            {
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary> Runs a command and asserts its reply came before the client's 10 s timeout </summary>
        static T Answered<T>(Func<T> command)
        {
            var watch = Stopwatch.StartNew();
            var result = command();
            // Half of the client's 10 s wait, so a command that returned this fast got a reply and
            // did not time out.
            Assert.True(watch.Elapsed.TotalSeconds < 5, "no reply, the client waited " + watch.Elapsed);
            return result;
        }

        static void Answered(Action command)
        {
            // Wraps a void command as one returning 0 so the same timing check applies.
            Answered(() => { command(); return 0; });
        }

        [Fact]
        public void ServiceRun_starts_the_program_and_a_second_call_finds_it()
        {
            int pid;
            // Before ServiceRun nothing answers, since the constructor has waited for a free port.
            using (var probe = new ProbeClient())
                Assert.False(probe.ProcessId(out pid));

            Assert.True(HwClient.ServiceRun());
            using (var probe = new ProbeClient())
                Assert.True(probe.ProcessId(out pid));
            // The answering process must be the service program from this bin/.
            Assert.Contains(Path.Combine(bin, "ZenroLin.Mobile.Devices.Honeywell.Hw.exe"), File.ReadAllText("/proc/" + pid + "/cmdline"));

            // With the service already up, a second ServiceRun must reuse it: the probe reports
            // the same process id.
            Assert.True(HwClient.ServiceRun());
            int again;
            using (var probe = new ProbeClient())
                Assert.True(probe.ProcessId(out again));
            Assert.Equal(pid, again);
        }

        // No decoder or camera initialises off Windows CE: each start is acknowledged as stopped.
        [Fact]
        public void Barcode_start_and_stop_are_acknowledged()
        {
            Assert.True(HwClient.ServiceRun());
            using (var client = new HwClient(string.Empty))
            {
                // Start is answered with false, and a second start after a stop gets the same
                // answer, so the service keeps taking commands after a refused start.
                Assert.False(Answered(() => client.BarcodeStartScanning()));
                Answered(() => client.BarcodeStopScanning());
                Assert.False(Answered(() => client.BarcodeStartScanning()));
            }
        }

        [Fact]
        public void BarcodeImager_start_and_stop_are_acknowledged()
        {
            Assert.True(HwClient.ServiceRun());
            using (var client = new HwClient(string.Empty))
            {
                // The same start, stop and start sequence, for the barcode imager.
                Assert.False(Answered(() => client.BarcodeImagerStart("Capture Image")));
                Answered(() => client.BarcodeImagerStop());
                Assert.False(Answered(() => client.BarcodeImagerStart("Capture Image")));
            }
        }

        [Fact]
        public void Camera_start_and_stop_are_acknowledged()
        {
            Assert.True(HwClient.ServiceRun());
            using (var client = new HwClient(string.Empty))
            {
                // The first argument is tried as true and then false; both starts are answered
                // with false.
                Assert.False(Answered(() => client.CameraStart(true, "Take Picture")));
                Answered(() => client.CameraStop());
                Assert.False(Answered(() => client.CameraStart(false, "Take Picture")));
            }
        }

        [Fact]
        public void A_second_client_is_served_while_the_first_is_connected()
        {
            Assert.True(HwClient.ServiceRun());
            // Two connections stay open at once, and the calls alternate between them, so each
            // must be served while the other is connected.
            using (var first = new HwClient(string.Empty))
            using (var second = new HwClient(string.Empty))
            {
                Answered(() => first.BarcodeStartScanning());
                Answered(() => second.CameraStart(true, "Take Picture"));
                Answered(() => first.BarcodeStopScanning());
                Answered(() => second.CameraStop());
            }
        }

        /// <summary>
        /// The service drops bytes until a request signature lines up, ignores reply frames, and
        /// answers a request with a reply frame.
        /// </summary>
        [Fact]
        public void The_service_resyncs_on_requests_and_answers_with_replies()
        {
            Assert.True(HwClient.ServiceRun());
            using (var tcp = new TcpClient())
            {
                tcp.Connect(IPAddress.Loopback, 8092);
                // Bytes the service has to skip, written together with a reply frame and a
                // request.
                var junk = Encoding.ASCII.GetBytes("HWRxHW");
                // The same packet encoded once as a reply (false) and once as a request (true).
                var reply = PacketHelper.PacketEncode(new pktProcessId(), false);
                var request = PacketHelper.PacketEncode(new pktProcessId(), true);
                var stream = tcp.GetStream();
                stream.Write(junk, 0, junk.Length);
                stream.Write(reply, 0, reply.Length);
                stream.Write(request, 0, request.Length);

                stream.ReadTimeout = 5000;
                // Reads one answer frame: its tag must be the reply tag, its type ProcessId, and
                // its length says how many body bytes follow.
                var header = ReadExactly(stream, 10);
                Assert.Equal("HWRE", Encoding.ASCII.GetString(header, 0, 4));
                // Bytes 4 and 5 hold the packet type, low byte first.
                Assert.Equal((int)HwPacketType.ProcessId, header[4] | header[5] << 8);
                var answer = (pktProcessId)PacketHelper.PacketDecode(HwPacketType.ProcessId, ReadExactly(stream, BitConverter.ToInt32(header, 6)));
                // The answer's process id must belong to the service program, checked through
                // /proc.
                Assert.Contains("ZenroLin.Mobile.Devices.Honeywell.Hw.exe", File.ReadAllText("/proc/" + answer.ProcessId + "/cmdline"));

                // The reply frame got no answer of its own.
                Thread.Sleep(500);
                // After half a second nothing more is buffered, so neither the junk nor the reply
                // frame drew a response.
                Assert.Equal(0, tcp.Available);
            }
        }

        /// <summary>
        /// Two requests sent together are both answered, and the service closes the connection
        /// when the client closes its end.
        /// </summary>
        [Fact]
        public void The_service_answers_requests_sent_together_and_closes_when_the_client_does()
        {
            Assert.True(HwClient.ServiceRun());
            using (var tcp = new TcpClient())
            {
                tcp.Connect(IPAddress.Loopback, 8092);
                var request = PacketHelper.PacketEncode(new pktProcessId(), true);
                var stream = tcp.GetStream();
                stream.ReadTimeout = 5000;
                // Both requests go out in one write, so the service has to split two frames out of
                // what it reads.
                var two = new byte[request.Length * 2];
                request.CopyTo(two, 0);
                request.CopyTo(two, request.Length);
                stream.Write(two, 0, two.Length);
                for (int i = 0; i < 2; i++)
                {
                    var header = ReadExactly(stream, 10);
                    Assert.Equal("HWRE", Encoding.ASCII.GetString(header, 0, 4));
                    ReadExactly(stream, BitConverter.ToInt32(header, 6));
                }

                // Shutting only the sending half keeps the socket readable; a Read returning 0
                // then shows the service closed its side.
                tcp.Client.Shutdown(SocketShutdown.Send);
                Assert.Equal(0, stream.Read(new byte[1], 0, 1));
            }
        }

        /// <summary>
        /// A server started while the port is busy takes it once it is free, and frees it when
        /// disposed.
        /// </summary>
        [Fact]
        public void A_server_takes_the_port_once_free_and_frees_it_when_disposed()
        {
            // Holds 8092 before the server is built, so the server starts while its port is taken.
            var busy = new TcpListener(IPAddress.Loopback, 8092);
            busy.Start();
            using (var frm = new frmScan())
            {
                var server = new HoneywellHwServer(frm);
                try
                {
                    // The server tries the port while it is held; after 300 ms the port is
                    // released.
                    Thread.Sleep(300);
                    busy.Stop();
                    var pid = -1;
                    var until = DateTime.Now.AddSeconds(5);
                    // Polls every 100 ms for up to 5 s; the id must be this test process, showing
                    // the in-process server took the port and no separate service did.
                    using (var probe = new ProbeClient())
                        while (!probe.ProcessId(out pid) && DateTime.Now < until)
                            Thread.Sleep(100);
                    Assert.Equal(Process.GetCurrentProcess().Id, pid);
                }
                finally
                {
                    server.Dispose();
                }
            }
            // After the server is disposed, the port can be bound again.
            Assert.True(PortFree());
        }

        /// <summary> A program that ends without disposing its server, a client connected, exits </summary>
        [Fact]
        public void A_program_ends_with_its_server_running_and_a_client_connected()
        {
            // The snippet builds a server it never keeps or disposes, opens a TcpClient to it
            // after 1 s, and returns from Main 0.5 s later; the options reference the library, the
            // service program and System.Windows.Forms so it can name HoneywellHwServer and
            // frmScan.
            Issue2Programs.CompileAndRunToEnd("Issue7Server", "class P { static void Main() { " +
                "new ZenroLin.Mobile.Devices.Honeywell.Hw.HoneywellHwServer(new ZenroLin.Mobile.Devices.Hw.Base.frmScan()); " +
                "System.Threading.Thread.Sleep(1000); var c = new System.Net.Sockets.TcpClient(\"127.0.0.1\", 8092); " +
                "System.Threading.Thread.Sleep(500); } }",
                "-r:ZenroLin.Mobile.Library.dll -r:ZenroLin.Mobile.Devices.Honeywell.Hw.exe -r:System.Windows.Forms");
        }

        /// <summary> A client made while app.config names no device assembly keeps the known service name </summary>
        [Fact]
        public void Without_a_device_assembly_the_known_service_name_is_kept()
        {
            new HwClient(string.Empty).Dispose();
            // AppConfig's non-public static Config dictionary is read through reflection after a
            // client has been built and disposed; its DeviceAssembly entry is removed for the call
            // and put back in finally, so later tests see the setting unchanged.
            var settings = (Dictionary<string, string>)typeof(AppConfig).GetProperty("Config", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var name = settings["DeviceAssembly"];
            try
            {
                settings.Remove("DeviceAssembly");
                // With the entry gone, ServiceRun must still find or start the service under its
                // known name.
                Assert.True(HwClient.ServiceRun());
            }
            finally
            {
                settings["DeviceAssembly"] = name;
            }
        }

        /// <summary>
        /// Loops until count bytes arrive, because one Read can return fewer; a Read of 0 means the
        /// peer closed and fails the assertion, which inside the fake service thread below ends its
        /// loop.
        /// </summary>
        static byte[] ReadExactly(Stream stream, int count)
        {
            var buf = new byte[count];
            for (int got = 0; got < count; )
            {
                int n = stream.Read(buf, got, count - got);
                Assert.True(n > 0, "connection closed");
                got += n;
            }
            return buf;
        }

        /// <summary>
        /// With devices that start (a service that acknowledges Start and then pushes a result, as
        /// HwServerWorker does on the device), each start is recognised by its own action and each
        /// result reaches its callback.
        /// </summary>
        [Fact]
        public void Started_devices_are_recognised_and_their_results_reach_the_callbacks()
        {
            // An 8 by 6 JPEG used as the imager result; its size is what the callback must report.
            var jpeg = new MemoryStream();
            using (var bmp = new Bitmap(8, 6))
                bmp.Save(jpeg, ImageFormat.Jpeg);
            // The test plays the service on 8092 itself, so no service program is involved.
            var listener = new TcpListener(IPAddress.Loopback, 8092);
            listener.Start();
            // A background thread; when the client goes away, a read fails or asserts, and the
            // empty catch lets the thread end quietly.
            var server = new Thread(() =>
            {
                try
                {
                    using (var tcp = listener.AcceptTcpClient())
                    {
                        var stream = tcp.GetStream();
                        // For each request it decodes the action, echoes it back as a reply with
                        // IsAck set, waits 200 ms, then pushes a Completed result for the same
                        // action.
                        while (true)
                        {
                            var header = ReadExactly(stream, 10);
                            var act = (pktAction)PacketHelper.PacketDecode(HwPacketType.Action, ReadExactly(stream, BitConverter.ToInt32(header, 6)));
                            act.IsAck = true;
                            PacketHelper.PacketSend(tcp, act, false);
                            Thread.Sleep(200);
                            var result = new pktAction { Action = act.Action, Status = ActionStatus.Completed };
                            // The payload depends on the action: barcode text with meta "d" for a
                            // scan, the JPEG bytes for the imager, and a file name flagged
                            // IsFileName for the camera.
                            if (act.Action == ActionType.Barcode)
                            {
                                result.Payload = Encoding.ASCII.GetBytes("8506150123089");
                                result.PayloadMeta = "d";
                            }
                            else if (act.Action == ActionType.BarcodeImager)
                                result.Payload = jpeg.ToArray();
                            else
                            {
                                result.Payload = Encoding.ASCII.GetBytes("/tmp/Photo1.jpg");
                                result.IsFileName = true;
                            }
                            PacketHelper.PacketSend(tcp, result, false);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true };
            server.Start();
            try
            {
                using (var client = new HwClient(string.Empty))
                {
                    string barcode = null, type = null, file = null;
                    Size image = Size.Empty;
                    // The callbacks run on the client's receive thread and only record what they
                    // get.
                    client.OnBarcode = (raw, meta) => { barcode = Encoding.ASCII.GetString(raw); type = meta; };
                    client.OnBarcodeImagerImage = img => image = img.Size;
                    client.OnImagerImage = name => file = name;

                    // Against this service each start returns true, unlike the real service's
                    // false; each 500 ms wait covers the 200 ms delay before a result.
                    Assert.True(Answered(() => client.BarcodeStartScanning()));
                    Thread.Sleep(500);
                    Assert.True(Answered(() => client.BarcodeImagerStart("Capture Image")));
                    Thread.Sleep(500);
                    Assert.True(Answered(() => client.CameraStart(true, "Take Picture")));
                    Thread.Sleep(500);

                    Assert.Equal("8506150123089", barcode);
                    Assert.Equal("d", type);
                    Assert.Equal(new Size(8, 6), image);
                    Assert.Equal("/tmp/Photo1.jpg", file);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Two results sent together both reach the callback, and a disposed client closes its
        /// connection.
        /// </summary>
        [Fact]
        public void Results_sent_together_arrive_and_a_disposed_client_disconnects()
        {
            var listener = new TcpListener(IPAddress.Loopback, 8092);
            listener.Start();
            var client = new HwClient(string.Empty);
            try
            {
                var codes = new List<string>();
                client.OnBarcode = (raw, meta) => { lock (codes) codes.Add(Encoding.ASCII.GetString(raw)); };
                // Runs on another thread because BarcodeStartScanning waits for the
                // acknowledgement, which this thread sends only after accepting the connection.
                var started = Task.Run(() => client.BarcodeStartScanning());
                using (var tcp = listener.AcceptTcpClient())
                {
                    var stream = tcp.GetStream();
                    stream.ReadTimeout = 5000;
                    var header = ReadExactly(stream, 10);
                    var act = (pktAction)PacketHelper.PacketDecode(HwPacketType.Action, ReadExactly(stream, BitConverter.ToInt32(header, 6)));
                    act.IsAck = true;
                    PacketHelper.PacketSend(tcp, act, false);
                    // Waits for the start call to return and expects it to treat the ack as
                    // success.
                    Assert.True(started.Result);

                    var first = PacketHelper.PacketEncode(new pktAction { Action = ActionType.Barcode, Status = ActionStatus.Completed, Payload = Encoding.ASCII.GetBytes("111") }, false);
                    var second = PacketHelper.PacketEncode(new pktAction { Action = ActionType.Barcode, Status = ActionStatus.Completed, Payload = Encoding.ASCII.GetBytes("222") }, false);
                    // Two result frames joined into one write, so the client has to split them out
                    // of a single read.
                    var two = new byte[first.Length + second.Length];
                    first.CopyTo(two, 0);
                    second.CopyTo(two, first.Length);
                    stream.Write(two, 0, two.Length);
                    Thread.Sleep(500);
                    // Locked because the callback adds from the client's thread; sorted because
                    // the order of arrival is not checked.
                    lock (codes)
                    {
                        codes.Sort();
                        Assert.Equal(new[] { "111", "222" }, codes);
                    }

                    // Disposing the client must close its socket, which the fake service sees as a
                    // Read returning 0.
                    client.Dispose();
                    Assert.Equal(0, stream.Read(new byte[1], 0, 1));
                }
            }
            finally
            {
                // Also runs when an assertion above failed, so neither the client nor the listener
                // outlives the test.
                client.Dispose();
                listener.Stop();
            }
        }
    }
}
