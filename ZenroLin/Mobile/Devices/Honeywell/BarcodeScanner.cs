/*
 * Wraps a hardware client's barcode scanning behind IBarcodeScanner. The constructor starts the
 * device service and creates a client whose OnBarcode callback leads to OnBarcodeData, which
 * raises StatusChanged and then BarcodeRead. A scan is started by the Print key on the form
 * assigned to EventsForm, by Read, or by setting ScannerOn or ScannerEnable to true. Every start
 * passes through StartScanning, which first asks ScannerMayScan. Exceptions inside the handlers
 * and scan methods go to ExceptionHandling and are not rethrown.
 */
using System;
using System.Windows.Forms;

using ZenroLin.Exceptions;
using ZenroLin.Mobile.Devices.Hw.Base;
using ZenroLin.Mobile.Devices.Scanners;

namespace ZenroLin.Mobile.Devices.Honeywell
{
    public class BarcodeScanner : IBarcodeScanner
    {
        #region IBarcodeScanner Members

        /// <summary>
        /// Created once in the constructor and used by StartScanning and StopScanning; its
        /// OnBarcode callback is the only path by which decoded data reaches this class.
        /// </summary>
        private HwClient hwClient;

        /// <summary>
        /// Raised only from OnBarcodeData; the public BarcodeRead event just adds to and removes
        /// from this field.
        /// </summary>
        event EventHandler<BarcodeReadEventArgs> barcodeRead;

        public event EventHandler<BarcodeReadEventArgs> BarcodeRead
        {
            add
            {
                this.barcodeRead += value;
            }
            remove
            {
                this.barcodeRead -= value;
            }
        }

        event EventHandler<ZenroLin.Mobile.Devices.Scanners.EventArgs<string>> statusChanged;

        public event EventHandler<ZenroLin.Mobile.Devices.Scanners.EventArgs<string>> StatusChanged
        {
            add
            {
                this.statusChanged += value;
            }
            remove
            {
                this.statusChanged -= value;
            }
        }

        private Form eventsForm;

        /// <summary>
        /// Set on the first Print KeyDown and cleared on KeyUp, so the key repeating while held
        /// starts only one scan per press.
        /// </summary>
        private bool eventsKeyDown;

        private void frm_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Print)
                {
                    this.eventsKeyDown = false;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex, true);
            }
        }

        private void frm_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Print)
                {
                    if (!this.eventsKeyDown)
                    {
                        this.eventsKeyDown = true;
                        e.Handled = true;

                        this.StartScanning();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex, true);
            }
        }

        /// <summary>
        /// A null form is ignored, so assigning null to EventsForm only unhooks the previous form.
        /// Removing a handler that was never added has no effect on a .NET event, which the
        /// EventsForm setter relies on. KeyPreview is left as it is when the form is unhooked.
        /// </summary>
        private void eventsFormSet(bool addEvents, Form frm)
        {
            try
            {
                if (frm == null)
                {
                    return;
                }

                if (addEvents)
                {
                    frm.KeyDown += this.frm_KeyDown;
                    frm.KeyUp += this.frm_KeyUp;
                    // KeyPreview lets the form see the scan key before the focused child control
                    // handles it.
                    frm.KeyPreview = true;
                }
                else
                {
                    frm.KeyDown -= this.frm_KeyDown;
                    frm.KeyUp -= this.frm_KeyUp;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex, true);
            }
        }

        public Form EventsForm
        {
            get
            {
                return this.eventsForm;
            }
            set
            {
                // Unhooks the old form first so a replaced form stops triggering scans.
                this.eventsFormSet(false, this.eventsForm);
                this.eventsForm = value;
                // Removing before adding keeps a form that is assigned twice from being hooked
                // twice and scanning twice per key press.
                this.eventsFormSet(false, this.eventsForm);
                this.eventsFormSet(true, this.eventsForm);
            }
        }

        /// <summary>
        /// Checked by StartScanning before every scan, whether it was started by the key, by Read,
        /// or by the ScannerOn or ScannerEnable setters.
        /// </summary>
        public Func<bool> ScannerMayScan { get; set; }

        private void OnBarcodeData(byte[] rawData, string barcodeType)
        {
            if (this.statusChanged != null)
            {
                this.statusChanged(this, new EventArgs<string>("Barcode found."));
            }

            try
            {
                // The symbology flag is 1 when the device named a barcode type and 0 when it gave
                // none.
                if (this.barcodeRead != null)
                {
                    // The length passed is always the whole array, e.g. 12 bytes gives 12; the two
                    // -1 arguments are passed unchanged.
                    this.barcodeRead(this, new BarcodeReadEventArgs(rawData, rawData.Length, -1, -1, (string.IsNullOrEmpty(barcodeType) ? 0 : 1)));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex, true);
            }
        }

        public BarcodeScanner()
        {
            try
            {

                // The service is started before the client is created; if either step throws, the
                // exception is handled and hwClient stays unset.
                HwClient.ServiceRun();
                this.hwClient = new HwClient(string.Empty)
                {
                    OnBarcode = this.OnBarcodeData,

                };
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex, true);
            }
        }

        private void StartScanning()
        {
            try
            {
                // The caller may veto a scan; with no delegate set, scanning is always allowed.
                if (ScannerMayScan != null && !ScannerMayScan())
                {
                    return;
                }

                if (this.statusChanged != null)
                {
                    this.statusChanged(this, new EventArgs<string>("Scanning Barcode..."));
                }

                this.hwClient.BarcodeStartScanning();

            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Reached only by setting ScannerOn or ScannerEnable to false; releasing the Print key
        /// does not stop a scan.
        /// </summary>
        private void StopScanning()
        {
            try
            {
                if (this.statusChanged != null)
                {
                    this.statusChanged(this, new EventArgs<string>("Scanning Stopped..."));
                }

                this.hwClient.BarcodeStopScanning();
            }
            catch (Exception ex)
            {
                ExceptionHandling.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Shares scannerOn with ScannerOn. The new value is not compared with the old one, so
        /// setting true while already on starts another scan.
        /// </summary>
        public bool ScannerEnable
        {
            get
            {
                return this.scannerOn;
            }
            set
            {
                // Like ScannerOn, this setter records the state the getter returns.
                this.scannerOn = value;
                if (value)
                {
                    this.StartScanning();
                }
                else
                {
                    this.StopScanning();
                }
            }
        }

        private bool scannerOn;

        /// <summary>
        /// Turns the scanner on.
        /// </summary>
        public bool ScannerOn
        {
            get
            {
                return this.scannerOn;
            }
            set
            {
                if (value)
                {
                    this.scannerOn = true;
                    this.StartScanning();
                }
                else
                {
                    this.scannerOn = false;
                    this.StopScanning();
                }
            }
        }


        /// <summary>
        /// Always true for this device; no check of the hardware is made.
        /// </summary>
        public bool HasScanner
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Has the same effect as the Print key, apart from the key-repeat guard, and still honours
        /// ScannerMayScan.
        /// </summary>
        public void Read()
        {
            this.StartScanning();
        }

        /// <summary>
        /// The timeout is not used; this behaves like Read().
        /// </summary>
        public void Read(int timeout)
        {
            // The timeout argument does not reach the hardware client.
            this.StartScanning();
        }

        /// <summary>
        /// Returns without acting; to stop an active scan, set ScannerOn or ScannerEnable to false.
        /// </summary>
        public void StopDecoder()
        {
            return;
        }

        #endregion

    }
}
