/*
 * Contract for a barcode imager that delivers preview images through a callback.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    using System;
    using System.Drawing;

    public interface IBarcodeImager : IPeripheralBase, IDisposable
    {
        Action<Image> OnImage { get; set; }

        bool StartPreview();

        void StopPreview();
    }
}
