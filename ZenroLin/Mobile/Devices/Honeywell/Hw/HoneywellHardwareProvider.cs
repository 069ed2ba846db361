using System;
using ZenroLin.Mobile.Devices.Hw.Base;

namespace ZenroLin.Mobile.Devices.Honeywell.Hw
{
    /// <summary>
    /// The Honeywell devices: the barcode reader on the decoder, and one imager on the imaging API
    /// that serves both the barcode imager (images) and the imager (photos). Each is created on
    /// first use; a device is present when it could be created.
    /// </summary>
    public class HoneywellHardwareProvider : HardwareProvider
    {
        public override bool BarcodeReaderPresent
        {
            get { return Present(() => BarcodeReader); }
        }

        public override bool BarcodeImagerPresent
        {
            get { return Present(() => BarcodeImager); }
        }

        public override bool ImagerPresent
        {
            get { return Present(() => Imager); }
        }

        public override IBarcodeReader BarcodeReader
        {
            get { return SingletonHelper.AquireSingleton<IBarcodeReader, BarcodeReader>(singletonLock, ref barcodeReader); }
        }

        public override IBarcodeImager BarcodeImager
        {
            get { return ImagingDevice; }
        }

        public override IImager Imager
        {
            get { return ImagingDevice; }
        }

        /// <summary> Both picture devices are the one imaging engine </summary>
        private Imager ImagingDevice
        {
            get
            {
                lock (singletonLock)
                {
                    if (imager == null)
                    {
                        var device = new Imager();
                        barcodeImager = device;
                        imager = device;
                    }
                    return (Imager)imager;
                }
            }
        }

        private bool Present(Func<object> device)
        {
            try
            {
                return device() != null;
            }
            catch (Exception ex)
            {
                new Logger().Exception(ex, "Present");
                return false;
            }
        }
    }
}
