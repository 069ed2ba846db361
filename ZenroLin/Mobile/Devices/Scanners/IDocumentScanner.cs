using System;
using System.Drawing.Imaging;

namespace ZenroLin.Mobile.Devices.Scanners
{
    /// <summary>
    /// A document imager: captured images arrive through ImageRead, progress through Feedback.
    /// </summary>
    public interface IDocumentScanner
    {
        event EventHandler<DocumentReadEventArgs> ImageRead;

        event EventHandler<FeedbackArgs> Feedback;

        void StartPreview();

        void EndScanning();

        bool ScannerEnable { get; set; }

        bool HasScanner { get; }

        ImageFormat ImageFormat { get; set; }
    }
}
