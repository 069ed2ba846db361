using System;

namespace ZenroLin.Mobile.Devices.Scanners
{
    /// <summary>
    /// The document imaging control the application places on a form; with ANPR set it reads
    /// the number plate in each image and reports it through Feedback.
    /// </summary>
    public interface IDocumentImagingControl
    {
        bool ANPR { get; set; }

        event EventHandler<FeedbackArgs> Feedback;
    }
}
