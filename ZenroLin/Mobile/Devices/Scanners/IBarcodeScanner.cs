using System;
using System.Windows.Forms;

namespace ZenroLin.Mobile.Devices.Scanners
{
    /// <summary>
    /// A barcode scanner: reads arrive through BarcodeRead, progress texts through StatusChanged.
    /// </summary>
    public interface IBarcodeScanner
    {
        event EventHandler<BarcodeReadEventArgs> BarcodeRead;

        event EventHandler<EventArgs<string>> StatusChanged;

        /// <summary>The form whose scan key starts a read.</summary>
        Form EventsForm { get; set; }

        /// <summary>Asked before a read starts; a false answer vetoes it.</summary>
        Func<bool> ScannerMayScan { get; set; }

        bool ScannerOn { get; set; }

        bool ScannerEnable { get; set; }

        bool HasScanner { get; }

        void Read();

        void Read(int timeout);
    }
}
