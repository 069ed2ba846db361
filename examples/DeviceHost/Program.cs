/*
 * Builds a form, lets the plug-in's providers put their controls and scanners on it when it loads,
 * turns the barcode scanner on once it is shown, and releases every device when it closes. Every
 * report goes through Show, which writes it to the console and adds it to the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenroLin.Mobile.Configuration;
using ZenroLin.Mobile.Devices;
using ZenroLin.Mobile.Devices.Scanners;

namespace ZenroLin.Mobile.Examples
{
    /// <summary>
    /// Hosts the Honeywell device plug-in as the ZenroLin application does: app.config names the
    /// device assembly (AppConfig.DeviceAssembly, after which the hardware service is named), the
    /// providers hand out the camera control, the document control and the barcode scanners, and
    /// the device serial number is shown. What the plug-in reports is listed on the form and on
    /// standard output.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Null until the form is built, so the lines shown before that (the device assembly) go
        /// only to standard output.
        /// </summary>
        static ListBox log;

        static void Show(string line)
        {
            Console.WriteLine(line);
            if (log == null)
                return;
            // Plug-in events can arrive on worker threads; BeginInvoke queues the add on the
            // list's thread and does not wait for it.
            if (log.InvokeRequired)
                log.BeginInvoke(new MethodInvoker(() => log.Items.Add(line)));
            else
                log.Items.Add(line);
        }

        [STAThread]
        static int Main()
        {
            Show("Device assembly: " + AppConfig.DeviceAssembly);
            // Returns exit code 1 before any provider is created.
            if (string.IsNullOrEmpty(AppConfig.DeviceAssembly))
            {
                Console.Error.WriteLine("Set DeviceAssembly in app.config beside ZenroLin.Mobile.Library.dll");
                return 1;
            }

            IDeviceDetailProvider device = new Devices.Honeywell.SerialNumberProvider();
            ICameraProvider cameras = new CameraProvider();
            IScannerProvider scanners = new Devices.Honeywell.ScannerProvider();

            var form = new Form { Text = "Device host", ClientSize = new Size(540, 440) };
            log = new ListBox { Parent = form, Dock = DockStyle.Bottom, Height = 140 };
            Show("Serial number: " + device.GetSerialNumber());

            ICameraControl camera = null;
            IDocumentImagingControl document = null;
            IBarcodeScanner scanner = null;
            // The devices are wired in Load, so their controls have the form as parent before it
            // first appears.
            form.Load += (sender, args) =>
            {
                if (cameras.HasCamera)
                {
                    camera = cameras.GetCameraControl();
                    ((Control)camera).Parent = form;
                }

                document = scanners.GetImageScannerControl();
                document.ANPR = true;
                // For example, Status true with country "GB" and confidence 85 gives "Document:
                // <message> (GB, confidence 85)"; with Status false only the message is shown.
                document.Feedback += (s, e) => Show("Document: " + e.FeedbackMessage + (e.Status ? " (" + e.CountryCode + ", confidence " + e.ConfidenceLevel + ")" : ""));
                var documentControl = (Control)document;
                documentControl.Parent = form;
                documentControl.Left = 270;

                scanner = scanners.GetBarcodeScanner();
                scanner.EventsForm = form;
                scanner.BarcodeRead += (s, e) => Show("Barcode: " + e.Text);
                scanner.StatusChanged += (s, e) => Show("Scanner: " + e.Value);

                // This scanner is never switched on here, so its lines appear only when the
                // plug-in raises its events.
                IBarcodeScanner idScanner = scanners.GetDecoderBarcodeScanner();
                idScanner.BarcodeRead += (s, e) => Show("ID document: " + e.DocumentType + " " + e.Text);
                idScanner.StatusChanged += (s, e) => Show("ID scanner: " + e.Value);
            };
            // Load runs before Shown, so scanner is already set here.
            form.Shown += (s, e) => scanner.ScannerOn = true;
            form.FormClosed += (s, e) =>
            {
                scanner.ScannerOn = false;
                if (camera != null)
                    camera.DisconnectCamera();
                ((ICameraControl)document).DisconnectCamera();
                scanners.PowerOffBarcodeScanner();
            };
            Application.Run(form);
            return 0;
        }
    }
}
