/*
 * Contract for a barcode reader that reports each scan as raw bytes plus a string.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    using System;

    public interface IBarcodeReader : IPeripheralBase, IDisposable
    {
        Action<byte[], string> OnBarcode { get; set; }

        bool StartScanning();

        void StopScanning();
    }
}
