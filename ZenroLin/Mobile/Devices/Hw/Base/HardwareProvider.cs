/*
 * Base for hardware providers that holds at most one barcode reader, one barcode imager and one
 * imager, and releases them. Each dispose helper takes the static lock shared by every provider,
 * disposes its device if one is set and sets the field back to null, so a repeated call does
 * nothing. Subclasses supply the presence flags and device properties, and HwServer assigns
 * ScanForm before its accept loop starts.
 */
using System;

namespace ZenroLin.Mobile.Devices.Hw.Base
{
    public abstract class HardwareProvider : IHardwareProvider, IDisposable
    {
        /// <summary>
        /// Static, so every provider instance and every dispose call serialise on this one lock.
        /// </summary>
        protected static volatile object singletonLock = new object();
        protected IBarcodeReader barcodeReader = null;
        protected IBarcodeImager barcodeImager = null;
        protected IImager imager = null;

        protected void DisposeBarcodeReader()
        {
            lock (singletonLock)
                if (barcodeReader != null)
                {
                    barcodeReader.Dispose();
                    barcodeReader = null;
                }
        }

        protected void DisposeBarcodeImager()
        {
            lock (singletonLock)
                if (barcodeImager != null)
                {
                    barcodeImager.Dispose();
                    barcodeImager = null;
                }
        }

        protected void DisposeImager()
        {
            lock (singletonLock)
                if (imager != null)
                {
                    imager.Dispose();
                    imager = null;
                }
        }

        public frmScan ScanForm
        {
            get;
            set;
        }

        #region implement IHardwareProvider
        public abstract bool BarcodeReaderPresent
        {
            get;
        }
        public abstract bool BarcodeImagerPresent
        {
            get;
        }
        public abstract bool ImagerPresent
        {
            get;
        }

        public abstract IBarcodeReader BarcodeReader
        {
            get;
        }

        public abstract IBarcodeImager BarcodeImager
        {
            get;
        }

        public abstract IImager Imager
        {
            get;
        }


        public void DisposeAll()
        {
            // Holding the lock across all three helpers keeps another thread from seeing a partly
            // disposed set; the helpers take the same lock again, which a Monitor allows on the
            // thread that already owns it.
            lock (singletonLock)
            {
                DisposeBarcodeReader();
                DisposeBarcodeImager();
                DisposeImager();
            }
        }
        #endregion

        public void Dispose()
        {
            DisposeAll();
        }
    }
}
