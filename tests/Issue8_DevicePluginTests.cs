/*
 * Tests the Honeywell device plug-in as an application would host it: its providers, its scanners
 * and its camera and document controls. The real hardware service on 8092 and decoder service on
 * 8091 are started from bin/. The constructor waits up to three minutes for both ports to stop
 * listening, checked in /proc/net/tcp, and carries on even if they do not. Dispose powers the
 * scanners off, ends only those services whose command line contains this bin/ path, and deletes
 * Photo.JPG from the working directory. Device input is faked through the callbacks of the private
 * hwClient field found by reflection, the scan key by calling Control.WndProc with a Keys.Print
 * message, and the services' Exceptions.log is read to count calls that reached the decoder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZenroLin.Mobile.Controls;
using ZenroLin.Mobile.DecoderService.Client;
using ZenroLin.Mobile.DecoderService.Types;
using ZenroLin.Mobile.Devices;
using ZenroLin.Mobile.Devices.Honeywell;
using ZenroLin.Mobile.Devices.Hw.Base;
using ZenroLin.Mobile.Devices.Scanners;

namespace ZenroLin.Mobile.Tests
{
    /// <summary>
    /// The Honeywell device plug-in (013) as the application hosts it: its constructors start the real
    /// hardware service (ZenroLin.Mobile.Devices.Honeywell.Hw.exe, 8092) and decoder service (8091) from
    /// bin/, which each test ends again. The device's scanner and imager give nothing under Mono, so a
    /// scan or an image is handed to the plug-in through its hardware client's callback, as the client's
    /// receive thread would.
    /// </summary>
    public class Issue8_DevicePluginTests : IDisposable
    {
        /// <summary>
        /// Windows key-down and key-up message ids, used to build scan-key messages.
        /// </summary>
        const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101;
        static readonly string bin = Path.GetDirectoryName(typeof(HwClient).Assembly.Location);
        /// <summary>
        /// Filled by StatusChanged handlers; xUnit builds a new instance, and so a new list, for
        /// each test.
        /// </summary>
        readonly List<string> statuses = new List<string>();

        /// <summary>Asks the hardware service for its process id, as HwClient.ServiceRun does.</summary>
        class HwProbe : HwClient
        {
            public HwProbe() : base(string.Empty) { }

            /// <summary>
            /// Returns -1 when no service answers, which KillOwn takes as nothing to end.
            /// </summary>
            public int ProcessId()
            {
                int pid;
                return cmdGetProcessId(out pid, true) ? pid : -1;
            }
        }

        public Issue8_DevicePluginTests()
        {
            // Other worktrees may run the same services for a while: wait until the ports are free.
            var end = DateTime.Now.AddMinutes(3);
            // The loop gives up after three minutes even if a port is still held; no assertion is
            // made.
            while (DateTime.Now < end && (Listening(8091) || Listening(8092)))
                Thread.Sleep(1000);
        }

        /// <summary>A socket listens on the port (state 0A in /proc/net/tcp).</summary>
        static bool Listening(int port)
        {
            // /proc/net/tcp shows the port as four upper-case hex digits after a colon, so 8092
            // becomes ":1F9C " and 8091 ":1F9B ".
            string local = ":" + port.ToString("X4") + " ";
            // Field 3 of a split line is the socket state; a line counts only when it holds the
            // port and its state is 0A.
            return File.ReadAllLines("/proc/net/tcp").Any(l => l.Contains(local) && l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[3] == "0A");
        }

        public void Dispose()
        {
            ScannerProvider.PowerOff();
            using (var probe = new HwProbe())
                KillOwn(probe.ProcessId());
            int pid;
            using (var decoder = new OIDecoderClient())
                KillOwn(decoder.ProcessGetId(out pid) ? pid : -1);
            // Photo.JPG is written to the working directory by the document control test.
            File.Delete("Photo.JPG");
        }

        /// <summary>Ends a service only when it was started from this bin/.</summary>
        static void KillOwn(int pid)
        {
            // A non-positive pid or a missing /proc entry gives an empty command line, which
            // cannot contain bin, so nothing is ended.
            string cmdline = pid > 0 && File.Exists("/proc/" + pid + "/cmdline") ? File.ReadAllText("/proc/" + pid + "/cmdline") : "";
            if (!cmdline.Contains(bin))
                return;
            using (var p = Process.GetProcessById(pid))
            {
                p.Kill();
                p.WaitForExit(10000);
            }
        }

        static void Pump(int ms)
        {
            // Runs the message loop at least once and until ms milliseconds have passed.
            var end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            } while (DateTime.Now < end);
        }

        /// <summary>The scan key (Keys.Print), as the window system hands it to a control.</summary>
        static void ScanKey(Control target, bool down)
        {
            // wParam carries the key code Keys.Print, and lParam stays zero.
            var m = Message.Create(target.Handle, down ? WM_KEYDOWN : WM_KEYUP, (IntPtr)(int)Keys.Print, IntPtr.Zero);
            var args = new object[] { m };
            // WndProc is protected, so it is called through reflection, and the message takes the
            // control's normal key path.
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        static HwClient ClientOf(object owner)
        {
            // Reads the private instance field hwClient from the owner's actual type; on a type
            // without that field GetField returns null and this call fails.
            return (HwClient)owner.GetType().GetField("hwClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested children and takes the first match; no match throws.
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>New lines the services wrote to bin/Exceptions.log since <paramref name="from"/>.</summary>
        static string LogSince(long from)
        {
            // FileShare.ReadWrite lets the services keep writing while the log is read;
            // OpenOrCreate makes an empty log when none exists yet.
            using (var fs = new FileStream(Path.Combine(bin, "Exceptions.log"), FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                // Clamped to the current length, so a log shorter than from gives an empty string.
                fs.Position = Math.Min(from, fs.Length);
                return new StreamReader(fs).ReadToEnd();
            }
        }

        static long LogLength()
        {
            var f = new FileInfo(Path.Combine(bin, "Exceptions.log"));
            return f.Exists ? f.Length : 0;
        }

        static int Count(string text, string part)
        {
            // Counts non-overlapping occurrences from the characters lost by removing them:
            // "abcab" loses 4 characters when "ab" is removed, and 4 / 2 = 2.
            return (text.Length - text.Replace(part, "").Length) / part.Length;
        }

        [Fact]
        public void Example_shows_the_device_serial_number_and_turns_the_barcode_scanner_on_through_the_service()
        {
            string ini = Path.GetTempFileName();
            // The serial is padded with spaces, and the host is expected to print it trimmed.
            File.WriteAllText(ini, "SerialNumberEx=  21345B0042  \n");
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "DeviceHost.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = bin
            };
            // The host reads the device ini from the path given in this environment variable.
            info.EnvironmentVariables["STANDIN_DEVICE_INI"] = ini;
            var lines = new List<string>();
            using (var host = Process.Start(info))
            {
                host.OutputDataReceived += (s, e) => { lock (lines) lines.Add(e.Data); };
                host.BeginOutputReadLine();
                var end = DateTime.Now.AddSeconds(120);
                // Waits up to 120 s for the scanner line, copying the list at each check because
                // output lines arrive on another thread.
                while (DateTime.Now < end && !lines.ToArray().Contains("Scanner: Scanning Barcode..."))
                    Thread.Sleep(200);
                // The host is killed once the line appears or time runs out; the hardware service
                // it started is still running afterwards and is ended by Dispose.
                host.Kill();
                host.WaitForExit(10000);
            }
            File.Delete(ini);

            // The first output line names the device assembly that was loaded.
            Assert.Equal("Device assembly: ZenroLin.Mobile.Devices.Honeywell.dll", lines[0]);
            Assert.Contains("Serial number: 21345B0042", lines);
            Assert.Contains("Scanner: Scanning Barcode...", lines);
            using (var probe = new HwProbe())
                Assert.Contains("ZenroLin.Mobile.Devices.Honeywell.Hw.exe", File.ReadAllText("/proc/" + probe.ProcessId() + "/cmdline"));
        }

        [Fact]
        public void SerialNumberProvider_reads_the_serial_once_and_keeps_it()
        {
            string ini = Path.GetTempFileName();
            // Set for the whole process so the provider finds the ini; cleared again in finally.
            Environment.SetEnvironmentVariable("STANDIN_DEVICE_INI", ini);
            try
            {
                File.WriteAllText(ini, "SerialNumber=S100\n");
                IDeviceDetailProvider device = new SerialNumberProvider();
                Assert.Equal("S100", device.GetSerialNumber());
                File.WriteAllText(ini, "SerialNumber=S200\n");
                // A new provider still returns S100 after the file changed, so the first serial
                // read is kept across instances.
                Assert.Equal("S100", new SerialNumberProvider().GetSerialNumber());
            }
            finally
            {
                Environment.SetEnvironmentVariable("STANDIN_DEVICE_INI", null);
                File.Delete(ini);
            }
        }

        [Fact]
        public void Providers_share_the_scanners_until_the_camera_powers_them_off()
        {
            IScannerProvider scanners = new ScannerProvider();
            var scanner = scanners.GetBarcodeScanner();
            Assert.IsType<BarcodeScanner>(scanner);
            // A second provider hands out the same scanner object.
            Assert.Same(scanner, new ScannerProvider().GetBarcodeScanner());
            var idScanner = scanners.GetDecoderBarcodeScanner();
            Assert.IsType<AlriLorBarcodeScanner>(idScanner);
            Assert.Same(idScanner, scanners.GetDecoderBarcodeScanner());
            // The first control is disposed when the using ends; a second call inside it must also
            // give a ScanDocumentControl.
            using ((Control)scanners.GetImageScannerControl())
                Assert.IsType<ScanDocumentControl>(scanners.GetImageScannerControl());
            Assert.Throws<NotImplementedException>(() => scanners.GetMagTapeScanner());

            ICameraProvider cameras = new CameraProvider();
            Assert.True(cameras.HasCamera);
            // While a camera control exists, the providers hand out new scanner objects instead of
            // the earlier ones.
            using ((Control)cameras.GetCameraControl())
            {
                Assert.NotSame(scanner, scanners.GetBarcodeScanner());
                Assert.NotSame(idScanner, scanners.GetDecoderBarcodeScanner());
            }
        }

        [Fact]
        public void BarcodeScanner_starts_and_stops_the_service_decoder_by_call_and_scan_key()
        {
            var scanner = new ScannerProvider().GetBarcodeScanner();
            scanner.StatusChanged += (s, e) => statuses.Add(e.Value);
            using (var form = new Form())
            {
                // The same form is assigned twice, and the status list below allows no doubled key
                // handling.
                scanner.EventsForm = form;
                scanner.EventsForm = form;
                form.Show();
                // The log length at this point, so only lines written during this test are
                // counted.
                long log = LogLength();

                scanner.Read();
                scanner.ScannerOn = true;
                Assert.True(scanner.ScannerOn);
                scanner.ScannerEnable = false;
                // The scan key is pressed while ScannerEnable is false, first with a repeated
                // key-down, then again while ScannerMayScan answers false.
                ScanKey(form, true);
                ScanKey(form, true);
                ScanKey(form, false);
                bool mayScan = false;
                scanner.ScannerMayScan = () => mayScan;
                ScanKey(form, true);
                ScanKey(form, false);
                scanner.ScannerOn = false;

                // Three starts and two stops in all.
                Assert.Equal(new[] { "Scanning Barcode...", "Scanning Barcode...", "Scanning Stopped...", "Scanning Barcode...", "Scanning Stopped..." }, statuses);
                // Each start reached the service, whose decoder has no async window off Windows CE.
                Assert.Equal(3, Count(LogSince(log), "DecodeAssembly.InitiateAsyncDecode"));
            }
        }

        [Fact]
        public void AlriLorBarcodeScanner_reads_a_scan_through_the_decoder_service()
        {
            var scanner = new ScannerProvider().GetDecoderBarcodeScanner();
            var reads = new List<BarcodeReadEventArgs>();
            scanner.BarcodeRead += (s, e) => reads.Add(e);
            scanner.StatusChanged += (s, e) => statuses.Add(e.Value);
            // The callback the hardware client calls from its receive thread, invoked here with
            // the barcode bytes and an empty meta string.
            var scan = ClientOf(scanner).OnBarcode;

            // These digits are decoded as a document of type "ID ZA" that carries them as its
            // IdNumber.
            scan(Encoding.ASCII.GetBytes("8506150123089"), "");
            var read = Assert.Single(reads);
            Assert.Equal("ID ZA", read.DocumentType);
            Assert.Equal("8506150123089", Assert.IsType<OISAID>(read.DecodedPayload).IdNumber);
            Assert.Contains("Credential Decoded : ID ZA", statuses);

            statuses.Clear();
            // The same digits with the last one changed raise no read event, only a "No barcode
            // detected" status.
            scan(Encoding.ASCII.GetBytes("8506150123088"), "");
            Assert.Single(reads);
            Assert.Equal("No barcode detected", statuses.Last());
        }

        /// <summary>
        /// A form carrying a WorkItem; the document control is hosted on one named "Vehicle".
        /// </summary>
        class WorkItemForm : Form, IWorkItemForm
        {
            public WorkItem WorkItem { get; set; }
        }

        [Fact]
        public void ScanDocumentControl_starts_a_document_image_and_sends_it_to_ANPR()
        {
            using (var form = new WorkItemForm { WorkItem = new WorkItem { Name = "Vehicle" } })
            {
                var document = (ScanDocumentControl)new ScannerProvider().GetImageScannerControl();
                var feedback = new List<FeedbackArgs>();
                document.ANPR = true;
                document.Feedback += (s, e) => feedback.Add(e);
                form.Controls.Add(document);
                form.Show();
                Pump(200);
                var button = Find<Button>(document, "btnTakePhoto");

                // The click starts a preview, and the scan-key press and release that follow
                // during the preview add no feedback.
                button.PerformClick();
                ScanKey(button, true);
                ScanKey(button, false);
                Assert.Equal(new[] { "Previewing..." }, feedback.Select(f => f.FeedbackMessage));

                using (var picture = new Bitmap(320, 240))
                {
                    Graphics.FromImage(picture).Clear(Color.White);
                    // A copy is handed over because the original is disposed when the using ends.
                    ClientOf(document).OnBarcodeImagerImage(new Bitmap(picture));
                }
                // Gives the image handling time to save Photo.JPG and report its feedback.
                Pump(200);
                Assert.True(File.Exists("Photo.JPG"));
                Assert.True(document.IsDirty);
                // A blank white picture yields Processing... and then Not found from the ANPR
                // step.
                Assert.Equal(new[] { "Previewing...", "Processing...", "Not found" }, feedback.Select(f => f.FeedbackMessage));
                Assert.Equal("Retake Photo", button.Text);
                // Text is the saved image in base64 and must decode as a JPEG.
                Assert.Equal(ImageFormat.Jpeg.Guid, Image.FromStream(new MemoryStream(Convert.FromBase64String(document.Text))).RawFormat.Guid);

                // After a photo, a scan-key press starts a new preview, which is the fourth
                // feedback entry.
                ScanKey(button, true);
                Assert.Equal("Previewing...", feedback.Last().FeedbackMessage);
                Assert.Equal(4, feedback.Count);
            }
        }

        static Image FromText(string base64)
        {
            return Image.FromStream(new MemoryStream(Convert.FromBase64String(base64)));
        }

        [Fact]
        public void ScanDocumentControl_Text_is_the_latest_image_alone_and_a_disconnected_control_starts_again()
        {
            using (var form = new Form())
            {
                var document = new ScanDocumentControl();
                form.Controls.Add(document);
                form.Show();
                var button = Find<Button>(document, "btnTakePhoto");
                button.PerformClick();

                // A detailed picture: its JPEG outgrows the stream's first buffer.
                var picture = new Bitmap(640, 480);
                // Many coloured lines make the JPEG large enough to outgrow the stream's first
                // buffer.
                using (var g = Graphics.FromImage(picture))
                    for (int i = 0; i < 640; i += 3)
                        g.DrawLine(new Pen(Color.FromArgb(i % 256, i * 7 % 256, i * 13 % 256)), i, 0, 640 - i, 640);
                ClientOf(document).OnBarcodeImagerImage(picture);
                byte[] jpeg = Convert.FromBase64String(document.Text);
                // The JPEG end-of-image marker FF D9 at the very end shows the whole encoding made
                // it into Text.
                Assert.Equal(new byte[] { 0xFF, 0xD9 }, jpeg.Skip(jpeg.Length - 2));
                // A second, smaller image must replace the first: Text decodes to the 160-pixel
                // width alone.
                ClientOf(document).OnBarcodeImagerImage(new Bitmap(160, 120));
                Assert.Equal(160, FromText(document.Text).Width);

                button.PerformClick();
                document.DisconnectCamera();
                // After disconnecting, a new click must create a client again.
                button.PerformClick();
                Assert.NotNull(ClientOf(document));
                document.DisconnectCamera();
            }
        }

        [Fact]
        public void CameraControl_Text_and_IsDirty_follow_each_photo_and_a_disconnected_camera_starts_again()
        {
            var control = new CameraProvider().GetCameraControl();
            using (var form = new Form())
            {
                form.Controls.Add((Control)control);
                form.Show();
                var button = Find<Button>((Control)control, "btnTakePhoto");
                button.PerformClick();
                // The client made by the click, kept to compare with the one after reconnecting.
                HwClient client = ClientOf(control);
                string photo = Path.GetTempFileName();
                using (var picture = new Bitmap(64, 48))
                    picture.Save(photo, ImageFormat.Jpeg);
                // Passes the photo's file path, as the camera client would.
                client.OnImagerImage(photo);
                Assert.True(((IDirty)control).IsDirty);
                Assert.Equal(64, FromText(control.Text).Width);

                control.DisconnectCamera();
                button.PerformClick();
                // Reconnecting after DisconnectCamera gives a new client object.
                Assert.NotSame(client, ClientOf(control));
                using (var picture = new Bitmap(32, 24))
                    picture.Save(photo, ImageFormat.Jpeg);
                ClientOf(control).OnImagerImage(photo);
                Assert.Equal(32, FromText(control.Text).Width);
                File.Delete(photo);
                control.DisconnectCamera();
            }
        }

        [Fact]
        public void CameraControl_takes_a_photo_by_button_and_scan_key_and_shows_it()
        {
            var control = new CameraProvider().GetCameraControl();
            using (var form = new Form())
            {
                form.Controls.Add((Control)control);
                form.Show();
                var button = Find<Button>((Control)control, "btnTakePhoto");
                // Text is empty before any photo.
                Assert.Equal("", control.Text);

                button.PerformClick();
                // The click keeps the caption Take Photo and creates the hardware client.
                Assert.Equal("Take Photo", button.Text);
                HwClient client = ClientOf(control);
                Assert.NotNull(client);

                string photo = Path.GetTempFileName();
                using (var picture = new Bitmap(64, 48))
                    picture.Save(photo, ImageFormat.Jpeg);
                client.OnImagerImage(photo);
                // A received photo changes the caption to Retake Photo and shows the preview box.
                Assert.Equal("Retake Photo", button.Text);
                Assert.True(Find<PictureBox>((Control)control, "pcbPreview").Visible);
                File.Delete(photo);

                // Taking a photo hooked the scan key on the owner form.
                ScanKey(form, true);
                // The scan key on the form starts a new photo and restores the Take Photo caption.
                Assert.Equal("Take Photo", button.Text);
            }
        }
    }
}
