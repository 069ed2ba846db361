/*
 * Contract for an imager that reports each captured image as a string.
 */
namespace ZenroLin.Mobile.Devices.Hw.Base
{
    using System;

    public interface IImager : IPeripheralBase, IDisposable
    {
        Action<string> OnImagerImage { get; set; }

        bool StartPreview(bool timestampImage);

        void StopPreview();
    }
}
