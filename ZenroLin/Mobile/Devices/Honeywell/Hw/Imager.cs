using System;
using System.Drawing;
using System.IO;
using System.Threading;
using MiveRix.Embedded.Imaging;
using ZenroLin.Mobile.Devices.Hw.Base;

namespace ZenroLin.Mobile.Devices.Honeywell.Hw
{
    /// <summary>
    /// The imaging engine, through the imaging API. A start takes a preview to see that the engine
    /// answers, then the picture is taken on its own thread, so the start is answered before the
    /// picture is sent: as a barcode imager the image itself, as an imager a photo saved to a JPEG
    /// file (with the time and date on it when asked) and handed on by file name.
    /// </summary>
    public class Imager : IBarcodeImager, IImager
    {
        private readonly object captureLock = new object();
        private ImageAssembly imageAssembly;
        private ImageAssembly.ResultCodes previewResult;
        private bool toFile;
        private bool timestampImage;
        private volatile bool stopped;
        private bool disposed;
        private Logger logger = new Logger();

        public Imager()
        {
            imageAssembly = new ImageAssembly();
            imageAssembly.PreviewEvent += (sender, e) => previewResult = e.ResultCode;
            imageAssembly.ImageEvent += OnCapture;
        }

        public Action<Image> OnImage { get; set; }

        public Action<string> OnImagerImage { get; set; }

        public bool StartPreview()
        {
            return Start(false, false);
        }

        public bool StartPreview(bool timestampImage)
        {
            return Start(true, timestampImage);
        }

        public void StopPreview()
        {
            stopped = true;
        }

        private bool Start(bool toFile, bool timestampImage)
        {
            lock (captureLock)
            {
                this.toFile = toFile;
                this.timestampImage = timestampImage;
                stopped = false;
                previewResult = ImageAssembly.ResultCodes.Initialize;
                imageAssembly.CapturePreviewImage();
                if (previewResult != ImageAssembly.ResultCodes.Success)
                    return false;
                new Thread(Capture).Start();
                return true;
            }
        }

        private void Capture()
        {
            lock (captureLock)
                if (!stopped)
                    imageAssembly.CaptureFullImage();
        }

        private void OnCapture(object sender, ImageAssembly.ImageEventArgs e)
        {
            try
            {
                if (e.ResultCode != ImageAssembly.ResultCodes.Success || stopped)
                    return;
                if (!toFile)
                {
                    if (OnImage != null)
                        OnImage(e.Image);
                    return;
                }
                if (timestampImage)
                    imageAssembly.OverlayWithTimeDate(ImageAssembly.ImageAlignment.BottomRight, 16, ImageAssembly.RasterOp.SRCCOPY);
                var fileName = Path.Combine(Path.GetTempPath(), "Photo" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg");
                imageAssembly.SaveFile(fileName, ImageAssembly.ImageFormats.Jpeg, 90);
                if (OnImagerImage != null)
                    OnImagerImage(fileName);
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "OnCapture");
            }
        }

        public void Dispose()
        {
            try
            {
                if (!disposed)
                {
                    disposed = true;
                    imageAssembly.Dispose();
                }
            }
            catch (Exception ex)
            {
                logger.Exception(ex, "Dispose");
            }
        }
    }
}
