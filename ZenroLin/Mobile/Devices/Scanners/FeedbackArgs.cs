using System;

namespace ZenroLin.Mobile.Devices.Scanners
{
    /// <summary>
    /// Progress or outcome of a document capture; for a read plate, its text, country and
    /// confidence.
    /// </summary>
    public class FeedbackArgs : EventArgs
    {
        public string FeedbackMessage { get; set; }

        public bool Status { get; set; }

        public string CountryCode { get; set; }

        public int ConfidenceLevel { get; set; }
    }
}
