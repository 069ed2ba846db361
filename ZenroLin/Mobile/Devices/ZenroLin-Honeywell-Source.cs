/*
 * Supplies the device's camera and barcode features. CameraProvider powers off any cached scanners
 * through ScannerProvider.PowerOff before handing out a new CameraControl. CameraControl starts
 * the camera on a button click or the Print key, receives the captured file path through a
 * callback, shows the image and exposes it as base64 PNG text. AlriLorBarcodeScanner receives raw
 * barcode bytes from its own client, runs them through a decoder, and reports progress through
 * StatusChanged and results through BarcodeRead. ScannerProvider keeps one static instance of each
 * scanner, shared by every provider, until PowerOff clears them.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace ZenroLin.Mobile.Devices {
    /// <summary>
    /// Camera provider
    /// </summary>
    public class CameraProvider : ICameraProvider {
        /// <summary>
        /// Wraps the native MessageBeep call from coredll.dll, the Windows CE platform library.
        /// </summary>
        public static class MessageBeep {
            [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "MessageBeep")]
            private static extern bool _MessageBeep(System.UInt32 type);

            public enum BeepType : uint {
                /// <summary>
                /// The unchecked cast turns -1 into the all-bits-set uint value; the member name is
                /// kept as written.
                /// </summary>
                Simeple = unchecked((uint)(-1)),
                MB_ICONASTERISK = 0x00000040,
                MB_ICONEXCLAMATION = 0x00000030,
                MB_ICONERROR = 0x00000010,
                /// <summary>
                /// Several names share a value, so MB_ICONERROR, MB_ICONHAND and MB_ICONSTOP all
                /// pass the same number to the native call, as do the asterisk and information pair
                /// and the exclamation and warning pair.
                /// </summary>
                MB_ICONHAND = 0x00000010,
                MB_ICONINFORMATION = 0x00000040,
                MB_ICONQUESTION = 0x00000020,
                MB_ICONSTOP = 0x00000010,
                MB_ICONWARNING = 0x00000030,
                MB_OK = 0x00000000
            }

            /// <summary>
            /// The enum value is cast to uint unchanged and the native boolean result is discarded.
            /// </summary>
            public static void Beep(BeepType beepType) {
                MessageBeep._MessageBeep((uint)beepType);
            }
        }

        /// <summary>
        /// Starts a new thread for each call, so the caller, such as the barcode decoding callback,
        /// continues without waiting for the native call to return.
        /// </summary>
        public static void BeepInThread(MessageBeep.BeepType beepType) {
            System.Threading.Thread beepThread = new System.Threading.Thread(() => MessageBeep.Beep(beepType));

            beepThread.Start();
        }

        #region ICameraProvider Members

        /// <summary>
        /// Returns an instance of ICameraControl
        /// </summary>
        /// <returns></returns>
        public ICameraControl GetCameraControl() {
            // before trying to take picture, attempt to shut down barcode scanner
            try {
                // Any scanner that is still active is powered off before the camera control is
                // built. A failure here is ignored, so a camera control is still returned.
                Honeywell.ScannerProvider.PowerOff();
            } catch (System.Exception) { }

            // A new control is created on every call, and each one creates its own camera client
            // when it first starts.
            return new Honeywell.CameraControl();
        }

        #endregion

        #region ICameraProvider Members

        /// <summary>
        /// Gets a value indicating whether this instance has camera.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has camera; otherwise, <c>false</c>.
        /// </value>
        public bool HasCamera {
            // Always reports a camera, whatever the hardware.
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Returns a new control on each call.
        /// </summary>
        public ICameraControl GetScanImageControl() {
            return new Honeywell.ScanDocumentControl();
        }
    }

    namespace Honeywell {
        /// <summary>
        /// Camera control
        /// </summary>
        public class CameraControl : UserControl, ICameraControl, ZenroLin.Mobile.Controls.IDirty {
            #region Private Members

            /// <summary>
            /// The button caption also serves as the capture state. With c_StartPhoto or
            /// c_ReTakePhoto a click starts the camera, and c_TakePhoto means a capture is pending.
            /// The comparisons use these constants, so the leading space in c_StartPhoto must stay
            /// consistent.
            /// </summary>
            const string c_TakePhoto = "Take Photo";
            const string c_ReTakePhoto = "Retake Photo";
            const string c_StartPhoto = " Start Photo";
            /// <summary>
            /// Required designer variable.
            /// </summary>
            private System.ComponentModel.IContainer components = null;
            private PictureBox pcbPhoto;
            private Button btnTakePhoto;
            private StatusBar stbStatus;
            private PictureBox pcbPreview;
            /// <summary>
            /// Created lazily by initCamera and released by DisconnectCamera. A null value means
            /// the camera has not been started.
            /// </summary>
            Hw.Base.HwClient hwClient;

            #endregion

            #region Dispose

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
            protected override void Dispose(bool disposing) {
                if (disposing && (components != null)) {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            #endregion

            #region Code

            /// <summary>
            /// Required method for Designer support - do not modify
            /// the contents of this method with the code editor.
            /// </summary>
            private void InitializeComponent() {
                this.pcbPhoto = new System.Windows.Forms.PictureBox();
                this.btnTakePhoto = new System.Windows.Forms.Button();
                this.stbStatus = new System.Windows.Forms.StatusBar();
                this.pcbPreview = new System.Windows.Forms.PictureBox();
                this.SuspendLayout();

                this.pcbPhoto.BackColor = System.Drawing.Color.White;
                this.pcbPhoto.Dock = System.Windows.Forms.DockStyle.Fill;
                this.pcbPhoto.Location = new System.Drawing.Point(0, 0);
                this.pcbPhoto.Name = "pcbPhoto";
                this.pcbPhoto.Size = new System.Drawing.Size(265, 253);
                this.pcbPhoto.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
                this.btnTakePhoto.BackColor = System.Drawing.SystemColors.ControlDark;
                this.btnTakePhoto.Dock = System.Windows.Forms.DockStyle.Bottom;
                this.btnTakePhoto.Location = new System.Drawing.Point(0, 253);
                this.btnTakePhoto.Name = "btnTakePhoto";
                this.btnTakePhoto.Size = new System.Drawing.Size(265, 20);
                this.btnTakePhoto.TabIndex = 5;
                this.btnTakePhoto.Text = c_ReTakePhoto;
                this.stbStatus.Location = new System.Drawing.Point(0, 273);
                this.stbStatus.Name = "stbStatus";
                this.stbStatus.Size = new System.Drawing.Size(265, 22);
                this.pcbPreview.BackColor = System.Drawing.Color.White;
                this.pcbPreview.Dock = System.Windows.Forms.DockStyle.Fill;
                this.pcbPreview.Location = new System.Drawing.Point(0, 0);
                this.pcbPreview.Name = "pcbPreview";
                this.pcbPreview.Size = new System.Drawing.Size(265, 253);
                this.pcbPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
                this.pcbPreview.Visible = false;

                this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
                this.Controls.Add(this.pcbPreview);
                this.Controls.Add(this.pcbPhoto);
                this.Controls.Add(this.btnTakePhoto);
                this.Controls.Add(this.stbStatus);
                this.Name = "CameraControl";
                this.Size = new System.Drawing.Size(265, 295);

                this.KeyUp += new KeyEventHandler(CameraControl_KeyUp);
                this.KeyDown += new KeyEventHandler(CameraControl_KeyDown);

                this.ResumeLayout(false);
            }



            #endregion

            /// <summary>
            /// Initializes a new instance of the <see cref="CameraControl"/> class.
            /// </summary>
            public CameraControl() {
                this.InitializeComponent();

                // Overrides the caption set by InitializeComponent, so a new control shows the
                // start state rather than the retake state.
                this.btnTakePhoto.Text = c_StartPhoto;
                this.btnTakePhoto.Click += new EventHandler(this.btnTakePhoto_Click);

                TimeStampImage = false;

                // The action does nothing once the control is disposed. Otherwise it runs
                // EnsureEvents through Invoke on the control's thread.
                Action ensureEvents = null;
                ensureEvents = () => {
                    if (!this.IsDisposed) {
                        this.Invoke(new Action(() => {
                            EnsureEvents();
                        }));
                    }
                };

                // The action is passed to At.Do with a two-second span.
                ZenroLin.Shared.ZenroLinExtensionMethods.At.Do(ensureEvents, TimeSpan.FromSeconds(2));
            }

            private Form ownerForm = null;
            /// <summary>
            /// Tracks whether Print is currently held, so repeated KeyDown events from a held key
            /// start the camera only once until KeyUp clears the flag.
            /// </summary>
            private bool keyScanDown = false;

            /// <summary>
            /// Hooks the Print-key handlers onto the owning form. KeyPreview lets the form see keys
            /// before its focused child control does.
            /// </summary>
            private void EnsureEvents() {
                StartPreview();
                //Only want to do this if the Camera Control is actually used
                if (OwnerForm != null) {
                    OwnerForm.KeyPreview = true;

                    // Removing the handlers before adding them keeps exactly one subscription,
                    // however often EnsureEvents runs, from the constructor action and from each
                    // internalStartPhoto.
                    OwnerForm.KeyDown -= CameraControl_KeyDown;
                    OwnerForm.KeyUp -= CameraControl_KeyUp;

                    OwnerForm.KeyDown += CameraControl_KeyDown;
                    OwnerForm.KeyUp += CameraControl_KeyUp;
                }
            }

            /// <summary>
            /// Looks up the owning form once and caches it. While the lookup returns null, for
            /// example before the control is placed on a form, it is retried on every access.
            /// </summary>
            protected Form OwnerForm {
                get {
                    if (ownerForm == null) {
                        this.ownerForm = ZenroLin.Mobile.Core.ExtensionMethods.OwnerForm(this);
                    }
                    return this.ownerForm;
                }
            }


            #region HelperFunctions

            /// <summary>
            /// The withRetry argument is not read. Failures are passed to the exception handler,
            /// which leaves hwClient null if the client constructor threw.
            /// </summary>
            protected void initCamera(bool withRetry) {
                try {
                    // The client is created once per control, and again after DisconnectCamera.
                    // ServiceRun must come before the client is constructed. The image callback is
                    // attached before the first CameraStart, so a client that exists delivers images.
                    if (hwClient == null) {
                        Hw.Base.HwClient.ServiceRun();
                        hwClient = new Hw.Base.HwClient(string.Empty);
                        hwClient.OnImagerImage = onImage;
                        hwClient.CameraStart(TimeStampImage, "Take Picture");
                    }
                } catch (Exception ex) {
                    Exceptions.ExceptionHandling.HandleException(ex, true);
                }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Starts a capture: the client is ensured, key hooks are refreshed, the photo box
            /// replaces the preview, and the caption switches to c_TakePhoto so later clicks do not
            /// restart the camera.
            /// </summary>
            void internalStartPhoto() {
                try {
                    this.initCamera(true);
                    this.EnsureEvents();
                    this.pcbPreview.Visible = false;
                    this.pcbPhoto.Visible = true;
                    this.btnTakePhoto.Text = c_TakePhoto;

                    // If initCamera swallowed a failure and hwClient is still null, this line
                    // throws and the catch below shows the message box. On the first call,
                    // initCamera has already issued one CameraStart before this one.
                    this.hwClient.CameraStart(TimeStampImage, "Take Picture");
                } catch (Exception ex) {
                    MessageBox.Show("Start preview failed: "
                                    + ex.Message,
                        "Camera Exception",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
            }


            /// <summary>
            /// Start display of camera preview
            /// </summary>
            public void StartPreview() {
                //Moved to takephotoclick
            }

            #endregion


            #region Events

            /// <summary>
            /// Runs the full start sequence only in the start or retake state. In the c_TakePhoto
            /// state a click only ensures that the client exists.
            /// </summary>
            void btnTakePhoto_Click(object sender, EventArgs e) {
                if (btnTakePhoto.Text == c_ReTakePhoto || btnTakePhoto.Text == c_StartPhoto) {
                    this.internalStartPhoto();
                }

                // initCamera does nothing once hwClient exists, so this call only matters if the
                // earlier start failed before the client was created, or DisconnectCamera released it.
                this.initCamera(true);
            }
            #endregion

            #region Events

            public bool TimeStampImage { get; set; }

            /// <summary>
            /// Called by the camera client with the path of the captured image file.
            /// </summary>
            void onImage(string fileName) {
                try {
                    // The callback can arrive off the UI thread, so the method re-enters itself
                    // through Invoke before touching any controls.
                    if (InvokeRequired) {
                        this.Invoke((Action<string>)this.onImage, fileName);
                        return;
                    }
                    FileName = fileName;
                    stbStatus.Text = ("Imager captured");

                    btnTakePhoto.Text = (c_ReTakePhoto);
                    this.LoadImage();
                    btnTakePhoto.Text = (c_ReTakePhoto);
                    // Clearing the cached base64 string makes the next Text read encode the new
                    // image, and isDirty tells IDirty consumers that unsaved image data exists.
                    text = null;
                    isDirty = true;

                } catch (Exception ex) {
                    Exceptions.ExceptionHandling.HandleException(ex);
                }
            }

            #endregion

            #region ICameraControl interface

            /// <summary>
            /// Gets or sets a value indicating whether image [base64 encode to text].
            /// </summary>
            /// <value>
            ///     <c>true</c> if [base64 encode to text]; otherwise, <c>false</c>.
            /// </value>
            public bool Base64EncodeToText { get; set; }

            /// <summary>
            /// Gets or sets the name of the file.
            /// </summary>
            /// <value>
            /// The name of the file.
            /// </value>
            public string FileName { get; set; }

            /// <summary>
            /// Becomes true after the first capture. Nothing in this control sets it back to false.
            /// </summary>
            private bool isDirty = false;

            /// <summary>
            /// Gets or sets a value indicating whether this instance is dirty.
            /// </summary>
            /// <value>
            ///     <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
            /// </value>
            public bool IsDirty {
                get {
                    return isDirty;
                }
            }

            /// <summary>
            /// Cache of the base64 PNG built from pcbPreview. It is reset to null by each new
            /// capture.
            /// </summary>
            private string text = null;

            /// <summary>
            /// Gets or sets the text.
            /// </summary>
            /// <value>
            /// The text.
            /// </value>
            public override string Text {
                get {

                    // The base64 PNG is built only when no cached value exists and pcbPreview holds
                    // a captured image. Until the next capture the cached string is returned. If no
                    // image was captured, the result is empty (a window caption may not be null).
                    if ((text == null) && (pcbPreview.Image != null)) {
                        try {
                            System.IO.MemoryStream ms = new System.IO.MemoryStream();

                            using (ms) {
                                this.pcbPreview.Image.Save(ms, ImageFormat.Png);
                                ms.Flush();

                                // Base64 turns every 3 bytes into 4 characters, so a 3000-byte PNG
                                // yields a 4000-character string.
                                text = Convert.ToBase64String(ms.ToArray());

                                ms.Close();
                            }
                        } catch (Exception ex) {
                            Exceptions.ExceptionHandling.HandleException(ex);
                        }
                    }

                    // If encoding throws, text stays null, the handler is called, and an empty
                    // string is returned. The next read then tries the encoding again.
                    return text ?? string.Empty;
                }

                set { }
            }

            /// <summary>
            /// Reads the captured file into a Bitmap, shows it in pcbPreview and hides pcbPhoto,
            /// which is the image that Text encodes. A missing file makes the FileStream
            /// constructor throw, and onImage's catch handles it.
            /// </summary>
            void LoadImage() {
                System.IO.FileStream fs = new System.IO.FileStream(FileName
                   , System.IO.FileMode.Open
                   , System.IO.FileAccess.Read);

                using (fs) {
                    fs.Position = 0;

                    pcbPreview.Image = new System.Drawing.Bitmap(fs);
                    pcbPreview.Visible = true;
                    pcbPhoto.Visible = false;

                    fs.Close();
                }
            }

            /// <summary>
            /// Fills pcbPhoto, not pcbPreview, and disposes the passed stream after the Bitmap is
            /// built.
            /// </summary>
            void LoadImage(System.IO.Stream ms) {
                using (ms) {
                    ms.Position = 0;

                    pcbPhoto.Image = new System.Drawing.Bitmap(ms);
                    ms.Close();
                }
            }

            /// <summary>
            /// Decodes the base64 text to bytes and hands them to the stream overload, which takes
            /// ownership of the stream and disposes it.
            /// </summary>
            void LoadImage(string b64) {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(Convert.FromBase64String(b64));

                this.LoadImage(ms);
            }

            public void RemoveHandlers() {
            }

            /// <summary>
            /// Releases the camera client so that the next initCamera builds a new one, running
            /// ServiceRun and CameraStart again.
            /// </summary>
            public void DisconnectCamera() {
                if (this.hwClient != null) {
                    try {
                        hwClient.Dispose();
                    } catch (System.Exception ex) {
                        Exceptions.ExceptionHandling.HandleException(ex, true);
                    }

                    // The field is cleared even when Dispose threw, so a failed release still
                    // leaves the control ready to reconnect.
                    hwClient = null;
                }
            }

            #endregion

            /// <summary>
            /// The Print key starts a capture. The handler is attached to both the control and its
            /// owner form, and keyScanDown keeps the second delivery from restarting the camera.
            /// </summary>
            void CameraControl_KeyDown(object sender, KeyEventArgs e) {
                try {
                    if (e.KeyCode == Keys.Print) {
                        if (this.keyScanDown) {
                            return;
                        }
                        this.keyScanDown = true;

                        internalStartPhoto();
                        e.Handled = true;
                    }
                } catch (System.Exception ex) {
                    // The as cast yields null when the direct parent is not a Form.
                    Exceptions.ExceptionHandling.HandleExceptionWithOwnerForm(ex, false, this.Parent as System.Windows.Forms.Form);
                }
            }

            /// <summary>
            /// Releasing Print re-arms the KeyDown handler for the next press.
            /// </summary>
            void CameraControl_KeyUp(object sender, KeyEventArgs e) {
                if (e.KeyCode == Keys.Print) {
                    this.keyScanDown = false;
                    e.Handled = true;
                }
            }
        }
    }

    namespace Honeywell {
        /// <summary>
        /// Barcode scanner that decodes raw scan data into credentials. The client calls
        /// OnBarcodeData, which reports through StatusChanged and BarcodeRead. Each event is raised
        /// only when it has subscribers.
        /// </summary>
        public class AlriLorBarcodeScanner : Scanners.IBarcodeScanner {
            public event EventHandler<Scanners.BarcodeReadEventArgs> BarcodeRead;
            public event EventHandler<Scanners.EventArgs<string>> StatusChanged;

            public System.Windows.Forms.Form EventsForm { get; set; }
            public Func<bool> ScannerMayScan { get; set; }

            /// <summary>
            /// Set in the constructor. If construction failed it remains null, and StartScanning
            /// and StopScanning then throw inside their own try blocks, where the exceptions are
            /// handled.
            /// </summary>
            Hw.Base.HwClient hwClient;


            /// <summary>
            /// ServiceRun runs before the client is constructed, as in initCamera. The barcode
            /// callback is attached immediately, and the decoder service is also run so that later
            /// OIDecoderClient instances can be created.
            /// </summary>
            public AlriLorBarcodeScanner() {
                try {
                    Hw.Base.HwClient.ServiceRun();
                    hwClient = new Hw.Base.HwClient(string.Empty);
                    hwClient.OnBarcode = OnBarcodeData;
                    DecoderService.Client.OIDecoderClient.ServiceRun();
                } catch (Exception ex) {
                    Exceptions.ExceptionHandling.HandleException(ex, true);
                }
            }

            /// <summary>
            /// Announces the status first, then asks the client to scan. A failure is handled after
            /// the status message has already gone out.
            /// </summary>
            private void StartScanning() {
                try {
                    if (StatusChanged != null) {
                        this.StatusChanged(this, new Scanners.EventArgs<string>("Scanning Barcode...")) ;
                    }
                    this.hwClient.BarcodeStartScanning();
                } catch (Exception ex) {
                    Exceptions.ExceptionHandling.HandleException(ex, true);
                }
            }

            private void StopScanning() {
                try {
                    if (StatusChanged != null) {
                        this.StatusChanged(this, new Scanners.EventArgs<string>("Scanning Stopped...")) ;
                    }
                    this.hwClient.BarcodeStopScanning();
                } catch (Exception ex) {
                    Exceptions.ExceptionHandling.HandleException(ex, true);
                }
            }

            private void OnBarcodeTimeout() {
                if (StatusChanged != null) {
                    this.StatusChanged(this, new Scanners.EventArgs<string>("No barcode detected")) ;
                }
            }

            /// <summary>
            /// Called by the client with the raw scan bytes; the barcodeType argument is not read.
            /// A new decoder is created for each scan and disposed in the finally block, whether
            /// decoding succeeds or throws.
            /// </summary>
            private void OnBarcodeData(byte[] rawData, string barcodeType) {
                if (StatusChanged != null) {
                    this.StatusChanged(this, new Scanners.EventArgs<string>("Barcode found, waiting for decoding...")) ;
                }

                DecoderService.Client.OIDecoderClient decoder = null;
                DecoderService.Types.OICredBase cred = null;
                try {
                    decoder = new DecoderService.Client.OIDecoderClient();
                    decoder.SaDlVlDecode(rawData, out cred);

                    // A null credential counts as nothing decoded and produces the same "No
                    // barcode detected" status as a decoding exception.
                    if (cred != null) {
                        CameraProvider.BeepInThread(CameraProvider.MessageBeep.BeepType.MB_ICONASTERISK);

                        OnDecodedCredential(cred);
                    } else {
                        OnBarcodeTimeout();
                    }
                } catch (System.Exception ex) {
                    Exceptions.ExceptionHandling.HandleException(ex, true);
                    OnBarcodeTimeout();
                } finally {
                    if (decoder != null) {
                        decoder.Dispose();
                    }
                }
            }

            /// <summary>
            /// Turns a decoded credential into a BarcodeRead event. Document types containing "raw"
            /// send the raw bytes as ASCII text. Other types send a summary text plus every binary
            /// entry and the credential itself.
            /// </summary>
            private void OnDecodedCredential(DecoderService.Types.OICredBase cred) {
                try {
                    if (StatusChanged != null) {
                        this.StatusChanged(this, new Scanners.EventArgs<string>("Credential Decoded : " + (string.IsNullOrEmpty(cred.DocumentType) ? "Unknown" : cred.DocumentType))) ;
                    }

                    // The test is case-insensitive, so "Raw Data" and "RAW" both take this branch.
                    // A null DocumentType is treated as an empty string and takes the other
                    // branch.
                    if ((cred.DocumentType ?? "").ToLower().Contains("raw")) {
                        // Picks the binary entry whose Name matches RawDataIndex, ignoring case.
                        // With bytes 72 and 73 in it, the event text would be "HI".
                        var rawData = cred.Binary.FirstOrDefault(x => string.Equals(x.Name, cred.RawDataIndex, StringComparison.InvariantCultureIgnoreCase));

                        if (rawData != null) {
                            var data = rawData.Value;

                            if (data != null) {
                                if (this.BarcodeRead != null) {
                                    this.BarcodeRead(this, new Scanners.BarcodeReadEventArgs() { DataBuffer = data, Text = System.Text.Encoding.ASCII.GetString(data, 0, data.Length) });
                                }
                            }
                        } else {
                            if (StatusChanged != null) {
                                this.StatusChanged(this, new Scanners.EventArgs<string>("Raw Barcode, no data")) ;
                            }
                        }

                    } else {
                        if (StatusChanged != null) {
                            this.StatusChanged(this, new Scanners.EventArgs<string>("Displaying Information")) ;
                        }

                        if (this.BarcodeRead != null) {
                            string text = cred.DocumentType ?? "DocumentType.Empty";

                            var value = cred.Binary.FirstOrDefault(x => string.Equals(x.Name, cred.RawDataIndex, StringComparison.InvariantCultureIgnoreCase));
                            if (value != null) {
                                text = System.Text.Encoding.ASCII.GetString(value.Value, 0, value.Value.Length);
                            }

                            // For this document type the text becomes the person identifier. If
                            // the credential is not an OICredPerson, the as cast yields null, the
                            // dereference throws, and the fixed error text is used instead.
                            if ("DL ZA".Equals(cred.DocumentType, StringComparison.OrdinalIgnoreCase)) {
                                try {
                                    text = ((cred as DecoderService.Types.OICredPerson)).PersonIdentifier;
                                } catch {
                                    text = "An Error Occurred for PersonIdentifier";
                                }
                            }

                            Scanners.BarcodeReadEventArgs args = new Scanners.BarcodeReadEventArgs() {
                                Text = text,
                                DocumentType = cred.DocumentType ?? "DocumentType.Empty",
                                BinaryPayload = new System.Collections.Generic.Dictionary<string, object>(),
                                DecodedPayload = cred
                            };
                            // Copies every binary entry by name. A repeated Name makes
                            // Dictionary.Add throw, the outer catch handles it, and BarcodeRead is
                            // then not raised for that scan.
                            ZenroLin.Mobile.Core.ExtensionMethods.ForEach(cred.Binary,
                                x => args.BinaryPayload.Add(x.Name, x.Value));

                            this.BarcodeRead(this, args);
                        }
                    }
                } catch (System.Exception ex) {
                    Exceptions.ExceptionHandling.HandleException(ex, true);
                } finally {
                    // Each decoded credential ends the scan state, even when a handler threw.
                    // StopScanning is not called here.
                    scannerOn = false;
                }
            }

            bool scannerOn = false;

            /// <summary>
            /// Setting the property changes the flag and starts or stops scanning. Setting it to
            /// its current value still calls the client again.
            /// </summary>
            public bool ScannerOn {
                get => scannerOn;
                set {
                    if (value) {
                        scannerOn = true;
                        this.StartScanning();
                    } else {
                        scannerOn = false;
                        this.StopScanning();
                    }
                }
            }

            /// <summary>
            /// Reads the same flag as ScannerOn. Setting it to false stops scanning without
            /// clearing the flag, and setting it to true has no effect.
            /// </summary>
            public bool ScannerEnable {
                get {
                    return scannerOn;
                }
                set {
                    if (!value) {
                        this.StopScanning();
                    }
                }
            }

            public bool HasScanner {
                get { return true; }
            }

            public void Read() {
                this.StartScanning();
            }

            public void Read(int timeout) {
            }
        }
    }

    namespace Honeywell {
        /// <summary>
        /// Scanner provider
        /// </summary>
        public class ScannerProvider : Scanners.IScannerProvider {
            /// <summary>
            /// Decodes this instance.
            /// </summary>
            /// <returns></returns>
            public Dictionary<string, object> Decode() {
                return new Dictionary<string, object>();
            }

            /// <summary>
            /// These static fields are shared by every ScannerProvider instance and stay set until
            /// PowerOff clears them.
            /// </summary>
            private static AlriLorBarcodeScanner alriLorScanner;
            private static BarcodeScanner barcodeScanner;

            /// <summary>
            /// Gets the barcode scanner.
            /// </summary>
            /// <returns></returns>
            public Scanners.IBarcodeScanner GetBarcodeScanner() {
                // Built on first request and reused until PowerOff sets the field back to null.
                if (barcodeScanner == null)
                    barcodeScanner = new BarcodeScanner();
                
                return barcodeScanner;
            }

            /// <summary>
            /// Gets the mag tape scanner.
            /// </summary>
            /// <returns></returns>
            public Scanners.IMagTapeScanner GetMagTapeScanner() {
                throw new System.NotImplementedException();
            }

            /// <summary>
            /// Gets the image scanner.
            /// </summary>
            /// <returns></returns>
            public Scanners.IDocumentScanner GetImageScanner() {
                throw new System.NotImplementedException();
            }

            /// <summary>
            /// Gets the image scanner.
            /// </summary>
            /// <returns></returns>
            public Scanners.IDocumentImagingControl GetImageScannerControl() {
                return new ScanDocumentControl();
            }


            /// <summary>
            /// A new AlriLorBarcodeScanner, with its own ServiceRun calls and client, is built only
            /// when the cached one has been cleared by PowerOff.
            /// </summary>
            public Scanners.IBarcodeScanner GetDecoderBarcodeScanner() {
                if (alriLorScanner == null) {
                    alriLorScanner = new AlriLorBarcodeScanner();
                }

                return alriLorScanner;
            }

            public void PowerOffBarcodeScanner() {
                try {
                    PowerOff();
                } catch (System.Exception ex) {
                    ZenroLin.Mobile.Core.MessageBox.Show(ex.Message);
                }
            }

            #region Controllers

            /// <summary>
            /// Acts only while a decoder scanner is cached, and then only powers it off. The next
            /// GetDecoderBarcodeScanner call builds a replacement.
            /// </summary>
            public static void PowerCycle() {
                if (alriLorScanner != null) {
                    PowerOff();
                }
            }

            /// <summary>
            /// Stops and clears both cached scanners so that later requests create fresh instances.
            /// Both steps share one try block, so an exception from the first scanner skips the
            /// second, and any exception is discarded.
            /// </summary>
            public static void PowerOff() {
                try {
                    if (alriLorScanner != null) {
                        // Setting ScannerEnable to false calls StopScanning on the client before
                        // the reference is dropped.
                        alriLorScanner.ScannerEnable = false;
                        alriLorScanner = null;
                    }

                    if (barcodeScanner != null) {
                        barcodeScanner.StopDecoder();
                        barcodeScanner = null;
                    }
                } catch (System.Exception) {

                }
            }

            #endregion
        }
    }
}
