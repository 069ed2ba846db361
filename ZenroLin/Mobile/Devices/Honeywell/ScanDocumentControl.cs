/*
 * WinForms control that drives a hardware imager client, shows each captured frame, saves it as a
 * JPEG and, when ANPR is set, runs plate recognition on it. A button click or Print key calls
 * ServiceStartPreview, which creates the client through initImager if needed and starts the
 * imager. The client later calls OnImage, possibly off the UI thread; OnImage moves itself onto
 * the UI thread, displays and saves the frame, then hands off to ProcessFile, which uses
 * FindBestPlate to fill OCRText, Metadata and the plate fields and raises Feedback. The inPreview
 * flag blocks a second start until a frame arrives or DisconnectCamera runs, and the cached Base64
 * text is reset on every capture.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ZenroLin.Exceptions;
using ZenroLin.Mobile.Controls;
using ZenroLin.Mobile.Core;
using ZenroLin.Mobile.DecoderService.Client;
using ZenroLin.Mobile.DecoderService.Types;
using ZenroLin.Mobile.Devices.Hw.Base;
using ZenroLin.Mobile.Devices.Scanners;

namespace ZenroLin.Mobile.Devices.Honeywell
{
    /// <summary>
    /// A generic Document imager scanner provider.  Provides truly generic document imaging control.
    /// </summary>
    public class ScanDocumentControl : UserControl, ZenroLin.Mobile.Devices.Scanners.IDocumentScanner, ICameraControl, ZenroLin.Mobile.Devices.Scanners.IDocumentImagingControl, ZenroLin.Mobile.Controls.IDirty
    {
        /// <summary>
        /// Button captions: the constructor replaces the designer caption with c_StartPhoto, and
        /// ProcessFile switches it to c_ReTakePhoto after a decode attempt.
        /// </summary>
        private const string c_TakePhoto = "Take Photo";
        private const string c_ReTakePhoto = "Retake Photo";
        private const string c_StartPhoto = " Start Photo";

        private bool init_ANPR;

        /// <summary>
        /// True from a successful imager start until OnImage receives a frame or DisconnectCamera
        /// runs; while it is true, further start requests are ignored.
        /// </summary>
        private bool inPreview;

        public bool ANPR { get; set; }

        public string Metadata { get; set; }

        public string OCRText { get; set; }

        public string CountryCode { get; set; }

        public int ConfidenceLevel { get; set; }

        public int RecognitionTime { get; set; }

        public bool Aimer { get; set; }

        /// <summary>
        /// Signature used to queue OnImage back onto the UI thread through BeginInvoke.
        /// </summary>
        private delegate void ImageEvent(Image img);

        /// <summary>
        /// Created lazily by initImager and set back to null by DisconnectCamera.
        /// </summary>
        private HwClient hwClient;

        public ScanDocumentControl()
        {
            // The designer controls must exist before the caption and label are set; the imager
            // client is then created right away.
            this.InitializeComponent();
            this.ImageFormat = ImageFormat.Jpeg;
            btnTakePhoto.Text = c_StartPhoto;
            btnTakePhoto.Click += new EventHandler(btnTakePhoto_Click);

            lblFeedback.Text = "Press the SCAN button\nto capture images.";
            this.initImager(true);
            this.Aimer = true;
        }

        /// <summary>
        /// Creates the client only while the field is null, so repeated calls do nothing. A failure
        /// goes to the exception handler and leaves the field null, so the BarcodeImagerStart call
        /// that follows in ServiceStartPreview throws and is caught there.
        /// </summary>
        private void initImager(bool withRetry)
        {
            try
            {
                if (this.hwClient == null)
                {
                    HwClient.ServiceRun();
                    this.hwClient = new HwClient(string.Empty);
                    // Every captured frame from the client arrives in OnImage.
                    this.hwClient.OnBarcodeImagerImage = new Action<Image>(this.OnImage);
                }
            }
            catch (System.Exception ex)
            {
                ZenroLin.Exceptions.ExceptionHandling.HandleException(ex, true);
            }
        }

        private void OnImage(Image img)
        {
            try
            {
                // The callback may run on a worker thread; BeginInvoke queues the same method on
                // the UI thread and returns, so everything below runs only on the UI thread.
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new ImageEvent(OnImage), new object[] { img });
                    return;
                }

                // Clearing the flag lets the next button or key press start another capture.
                inPreview = false;

                this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
                this.pictureBox1.Image = img;
                // Invalidates the Base64 cache so the Text getter encodes the new picture.
                this.text = null;
                pictureBox1.Refresh();

                // FileName and photoFileName both name the same relative file, which each capture
                // overwrites after deleting the old copy.
                this.photoFileName = this.FileName = "Photo.JPG";

                if (File.Exists(this.photoFileName))
                {
                    File.Delete(this.photoFileName);
                }
                // Saved as JPEG whatever ImageFormat is; that property only affects the Text
                // encoding.
                img.Save(this.FileName, ImageFormat.Jpeg);

                if (this.ANPR)
                {
                    // ProcessFile decodes the image in pictureBox1, so the picture must be
                    // assigned above before this call.
                    this.ProcessFile(this.FileName);

                }

                lblFeedback.Text = "";
                lblFeedback.Refresh();

                this.Refresh();

                // Reported through IsDirty.
                this.isDirty = true;
            }
            catch (System.Exception ex)
            {
                ZenroLin.Exceptions.ExceptionHandling.HandleExceptionWithOwnerForm(ex, false, this.Parent as Form);
            }
        }

        /// <summary>
        /// Starts the PhotoPic Preview.
        /// </summary>
        private void ServiceStartPreview()
        {
            try
            {
                if (!this.inPreview)
                {
                    // Name passed to the imager: the work item's name, "Capture Image" when that
                    // name is null, or empty when the owner form has no work item.
                    string name = "";
                    Form frm = this.OwnerForm();
                    if (frm != null && frm is IWorkItemForm && (frm as IWorkItemForm).WorkItem != null)
                    {
                        name = (frm as IWorkItemForm).WorkItem.Name ?? "Capture Image";
                    }

                    // Recreates the client if DisconnectCamera released it.
                    this.initImager(true);
                    this.hwClient.BarcodeImagerStart(name);

                    if (ANPR && this.feedback != null)
                    {
                        this.feedback(this, new FeedbackArgs() { FeedbackMessage = "Previewing..." });
                    }


                    // Set only after the start call succeeded; if it throws, the flag stays false
                    // and the next press retries.
                    this.inPreview = true;
                }
            }
            catch (System.Exception ex)
            {
                ZenroLin.Exceptions.ExceptionHandling.HandleException(ex, true);
            }
        }


        private void btnTakePhoto_Click(object sender, EventArgs e)
        {
            ServiceStartPreview();
        }


        #region IDocumentScanner Members

        /// <summary>
        /// Has no body; captures start only through ServiceStartPreview, so the call in ProcessFile
        /// has no effect.
        /// </summary>
        public void StartPreview()
        {
        }

        #endregion

        //Keyup indicator
        private bool keyScanDown = false;

        /// <summary>
        /// Releasing the scan key re-arms KeyDown for the next press.
        /// </summary>
        private void ScanDocumentControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Print)
            {
                keyScanDown = false;
                e.Handled = true;
            }
        }


        private void ScanDocumentControl_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Print)
                {
                    // Auto-repeat KeyDown events while the key is held do not start extra
                    // captures.
                    if (!keyScanDown)
                    {
                        keyScanDown = true;
                        e.Handled = true;

                        ServiceStartPreview();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ZenroLin.Exceptions.ExceptionHandling.HandleExceptionWithOwnerForm(ex, false, this.Parent as Form);
            }
        }

        public bool Base64EncodeToText { get; set; }

        public string FileName { get; set; }

        private bool isDirty;
        public bool IsDirty
        {
            get
            {
                return this.isDirty;
            }
        }

        private string text;

        /// <summary>
        /// Returns an empty string when there is no picture or encoding fails; the encoding uses
        /// ImageFormat, JPEG by default.
        /// </summary>
        public override string Text
        {
            get
            {
                // The Base64 text is built once from the current picture and cached until the next
                // capture; the setter ignores writes.
                if (this.text == null)
                {
                    if (this.pictureBox1.Image != null)
                    {
                        try
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                this.pictureBox1.Image.Save(ms, this.ImageFormat);
                                ms.Flush();
                                this.text = System.Convert.ToBase64String(ms.ToArray());
                                ms.Close();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            ZenroLin.Exceptions.ExceptionHandling.HandleException(ex);
                        }
                    }
                }

                return this.text ?? string.Empty;
            }
            set
            {
            }
        }

        private void LoadImage()
        {
            try
            {
                // Shows the file named by FileName; any failure, such as a missing file, goes to
                // the exception handler.
                using (FileStream fs = new FileStream(this.FileName, FileMode.Open, FileAccess.Read))
                {
                    fs.Position = 0;

                    this.pictureBox1.Image = new Bitmap(fs);
                    this.pictureBox1.Visible = true;

                    fs.Close();
                }
            }
            catch (System.Exception ex)
            {
                ZenroLin.Exceptions.ExceptionHandling.HandleException(ex);
            }
        }

        private void LoadImage(Stream ms)
        {
            // The using block disposes the stream passed in, so the caller must not use it
            // afterwards.
            using (ms)
            {
                ms.Position = 0;

                this.pictureBox1.Image = new Bitmap(ms);

                ms.Close();
            }
        }

        private void LoadImage(string b64)
        {
            try
            {
                // Malformed Base64 throws here and is handled below without changing the picture.
                MemoryStream ms = new MemoryStream(System.Convert.FromBase64String(b64));

                this.LoadImage(ms);
            }
            catch (System.Exception ex)
            {
                ZenroLin.Exceptions.ExceptionHandling.HandleException(ex);
            }
        }

        private void ProcessFile(string filename)
        {
            try
            {
                // Runs on the UI thread from OnImage and reads its input from pictureBox1.Image,
                // not from the file name argument.
                CameraProvider.BeepInThread(CameraProvider.MessageBeep.BeepType.MB_OK);

                if (this.feedback != null)
                {
                    this.feedback(this, new FeedbackArgs() { FeedbackMessage = "Processing..." });
                }

                Thread.Sleep(50);

                lblFeedback.Text = "";
                // OCRText and Metadata are cleared before decoding, so a miss leaves them empty,
                // while CountryCode, ConfidenceLevel and RecognitionTime keep their values from
                // the last accepted plate.
                this.Metadata = "";
                this.OCRText = "";
                OIPlate plate = this.FindBestPlate((Bitmap)this.pictureBox1.Image);
                if (plate != null)
                {
                    CameraProvider.BeepInThread(CameraProvider.MessageBeep.BeepType.MB_ICONASTERISK);

                    // Only High or Average confidence fills the result properties and reports
                    // Status true; any other level reports the plate text with Status false.
                    if (plate.ConfidenceLevel == PlateConfidenceLevel.High || plate.ConfidenceLevel == PlateConfidenceLevel.Average)
                    {
                        this.OCRText = plate.Text;
                        this.CountryCode = plate.countryCode;
                        this.ConfidenceLevel = (int)plate.ConfidenceLevel;
                        this.RecognitionTime = plate.RecognitionTime;

                        if (this.feedback != null)
                        {
                            this.feedback(this, new FeedbackArgs() { Status = true, FeedbackMessage = this.OCRText, CountryCode = plate.countryCode, ConfidenceLevel = (int)plate.ConfidenceLevel });
                        }
                    }
                    else
                    {
                        if (this.feedback != null)
                        {
                            this.feedback(this, new FeedbackArgs() { Status = false, FeedbackMessage = plate.Text });
                        }
                    }


                    // Metadata describes the plate just read, whether or not it was accepted.
                    this.Metadata = string.Format(@"<meta ConfidenceLevel=""{0}"" ConfidenceLevelText=""{1}""  CountryCode=""{2}"" RecognitionTime=""{3}"" />", (int)plate.ConfidenceLevel, plate.ConfidenceLevel.ToString(), plate.countryCode, plate.RecognitionTime);

                    // A plate that is a COM object is released here so the decoder does not keep
                    // holding it; one decoded from the decoder service's reply is a plain object.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(plate))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(plate);
                    plate = null;

                    GC.Collect();
                }
                else
                {
                    if (this.feedback != null)
                    {
                        this.feedback(this, new FeedbackArgs() { Status = false, FeedbackMessage = "Not found" });
                    }
                }

                // An empty result means no plate, or only a low-confidence plate, was read.
                if (string.IsNullOrEmpty(this.OCRText))
                {
                    this.StartPreview();
                }

                this.btnTakePhoto.Text = c_ReTakePhoto;
            }
            catch (System.Exception ex)
            {
                ZenroLin.Exceptions.ExceptionHandling.HandleException(ex);
            }
        }

        /// <summary>
        /// Decoder errors are handled and lead to a null result; the client is disposed in every
        /// case. The first plate is kept unless a later one has a country code while the kept one
        /// has none. Example: [A without code, B "GB", C "FR"] gives A, then B replaces it, and C
        /// does not, so B is returned. An empty array returns null.
        /// </summary>
        protected OIPlate FindBestPlate(Bitmap bmp)
        {
            OIDecoderClient client = null;

            OIPlates plates = null;
            try
            {
                client = new OIDecoderClient();
                client.AnprDecode(bmp, out plates);


            }
            catch (System.Exception ex)
            {
                ZenroLin.Exceptions.ExceptionHandling.HandleException(ex);
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }

            if (plates == null || plates.Plates == null)
            {
                return null;
            }

            OIPlate bestPlate = null;

            for (int i = 0; i < plates.Plates.Length; i++)
            {
                OIPlate pt = plates.Plates[i];
                if (bestPlate == null)
                {
                    bestPlate = pt;
                    continue;
                }

                if ((!String.IsNullOrEmpty(pt.countryCode) && (String.IsNullOrEmpty(bestPlate.countryCode))))
                {
                    bestPlate = pt;
                }
            }
            return bestPlate;
        }

        #region ICameraControl Members

        public void RemoveHandlers()
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the hardware client and ends the preview it served; the next button or scan key
        /// press creates a new client through initImager because the field is set to null.
        /// </summary>
        public void DisconnectCamera()
        {
            // Calling this when no client exists does nothing; a failing Dispose is handled, and
            // the field is still cleared.
            if (this.hwClient != null)
            {
                try
                {
                    this.hwClient.Dispose();
                }
                catch (System.Exception ex)
                {
                    ZenroLin.Exceptions.ExceptionHandling.HandleException(ex);
                }

                this.hwClient = null;
                this.inPreview = false;
            }
        }

        #endregion

        #region ICameraControl Members


        #endregion

        #region IDocumentScanner Members

        /// <summary>
        /// Explicit accessors over private fields let this class raise the events, and each raise
        /// first checks that there is a subscriber.
        /// </summary>
        private event EventHandler<DocumentReadEventArgs> imageRead;
        public event EventHandler<DocumentReadEventArgs> ImageRead
        {
            add
            {
                this.imageRead += value;
            }
            remove
            {
                this.imageRead -= value;
            }
        }

        private event EventHandler<FeedbackArgs> feedback;
        public event EventHandler<FeedbackArgs> Feedback
        {
            add
            {
                this.feedback += value;
            }
            remove
            {
                this.feedback -= value;
            }
        }
        public bool ScannerEnable { get; set; }

        /// <summary>
        /// Always true; availability is not probed.
        /// </summary>
        public bool HasScanner
        {
            get
            {
                return true;
            }
        }

        public ImageFormat ImageFormat { get; set; }

        /// <summary>
        /// Only clears the flag; the client and any preview in progress are not touched.
        /// </summary>
        public void EndScanning()
        {
            this.ScannerEnable = false;
        }

        public string photoFileName { get; set; }

        #endregion

        private IContainer components;
        private PictureBox pictureBox1;
        public Label lblFeedback;
        private Button btnTakePhoto;

        /// <summary>
        /// Only the designer components are released here; the imager client is released only by
        /// DisconnectCamera.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The key handlers are attached to both the button and the control so the scan key works
        /// whichever has focus; the feedback label starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblFeedback = new Label();
            this.pictureBox1 = new PictureBox();
            this.btnTakePhoto = new Button();
            this.SuspendLayout();
            // 
            // lblFeedback
            // 
            this.lblFeedback.Dock = DockStyle.Top;
            this.lblFeedback.Location = new Point(0, 0);
            this.lblFeedback.Name = "lblFeedback";
            this.lblFeedback.Size = new Size(265, 33);
            this.lblFeedback.Text = "label1";
            this.lblFeedback.TextAlign = ContentAlignment.TopCenter;
            this.lblFeedback.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = DockStyle.Fill;
            this.pictureBox1.Location = new Point(0, 33);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(265, 242);
            // 
            // btnTakePhoto
            // 
            this.btnTakePhoto.BackColor = SystemColors.ControlDark;
            this.btnTakePhoto.Dock = DockStyle.Bottom;
            this.btnTakePhoto.Location = new Point(0, 275);
            this.btnTakePhoto.Name = "btnTakePhoto";
            this.btnTakePhoto.Size = new Size(265, 20);
            this.btnTakePhoto.TabIndex = 6;
            this.btnTakePhoto.Text = c_TakePhoto;
            this.btnTakePhoto.KeyDown += new KeyEventHandler(this.ScanDocumentControl_KeyDown);
            this.btnTakePhoto.KeyUp += new KeyEventHandler(this.ScanDocumentControl_KeyUp);
            // 
            // ScanDocumentControl
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnTakePhoto);
            this.Controls.Add(this.lblFeedback);
            this.Name = "ScanDocumentControl";
            this.Size = new Size(265, 295);
            this.KeyUp += new KeyEventHandler(this.ScanDocumentControl_KeyUp);
            this.KeyDown += new KeyEventHandler(this.ScanDocumentControl_KeyDown);
            this.ResumeLayout(false);
        }
    }
}
