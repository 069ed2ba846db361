/*
 * Reports which scanning devices are available and exposes an instance of each, together with a
 * scan form.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    public interface IHardwareProvider
    {
        bool BarcodeReaderPresent { get; }

        bool BarcodeImagerPresent { get; }

        bool ImagerPresent { get; }

        IBarcodeReader BarcodeReader { get; }

        IBarcodeImager BarcodeImager { get; }

        IImager Imager { get; }

        frmScan ScanForm { get; set; }
    }
}
