namespace AlriLor.BarcodeManager
{
    using System.Collections.Generic;
    using AlriLor.Peripherals;

    /// <summary>
    /// A decoder the barcode manager offers raw barcodes to, highest Piority first.
    /// </summary>
    public interface IBarcodeDataDecoder : IPeripheral, IConfigurable
    {
        byte[] Payload { get; set; }

        byte Piority { get; }

        bool Decode(out DecodedPayload decodedPayload, out Dictionary<string, object> binaryPayload);
    }
}
