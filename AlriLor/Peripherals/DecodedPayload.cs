namespace AlriLor.Peripherals
{
    using System;

    /// <summary>
    /// Base of every decoder's result. RawDataIndex names the binary payload entry that holds
    /// the raw barcode.
    /// </summary>
    public class DecodedPayload
    {
        public string DocumentType { get; set; }

        /// <summary>
        /// When the barcode manager got the decode.
        /// </summary>
        public DateTime DecodingTime { get; set; }

        public string RawDataIndex { get; set; }
    }
}
