using System.Collections.Generic;

namespace ZenroLin.Mobile.Devices.Scanners
{
    /// <summary>
    /// What the application asks a device assembly for to read barcodes and documents.
    /// </summary>
    public interface IScannerProvider
    {
        Dictionary<string, object> Decode();

        IBarcodeScanner GetBarcodeScanner();

        IBarcodeScanner GetDecoderBarcodeScanner();

        IMagTapeScanner GetMagTapeScanner();

        IDocumentScanner GetImageScanner();

        IDocumentImagingControl GetImageScannerControl();

        void PowerOffBarcodeScanner();
    }
}
