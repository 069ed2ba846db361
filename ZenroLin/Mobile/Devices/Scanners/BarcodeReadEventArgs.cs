using System;
using System.Collections.Generic;
using System.Text;

namespace ZenroLin.Mobile.Devices.Scanners
{
    /// <summary>
    /// One barcode read: the raw bytes, their text and, for a decoded document, its type,
    /// named binaries and the decoded credential.
    /// </summary>
    public class BarcodeReadEventArgs : EventArgs
    {
        public BarcodeReadEventArgs()
        {
        }

        /// <summary>
        /// A raw read of <paramref name="length"/> bytes; the text is those bytes as ASCII. The
        /// other three values (two -1 and a symbology flag at the one caller) are read by no one.
        /// </summary>
        public BarcodeReadEventArgs(byte[] data, int length, int value1, int value2, int symbology)
        {
            this.DataBuffer = new byte[length];
            Array.Copy(data, this.DataBuffer, length);
            this.Text = Encoding.ASCII.GetString(this.DataBuffer, 0, length);
        }

        public byte[] DataBuffer { get; set; }

        public string Text { get; set; }

        public string DocumentType { get; set; }

        public Dictionary<string, object> BinaryPayload { get; set; }

        public object DecodedPayload { get; set; }
    }
}
