namespace AlriLor.BarcodeManager
{
    using AlriLor.Peripherals;

    /// <summary>
    /// The contract decoder plug-ins export their discovery class under.
    /// </summary>
    public interface IDataDecoderDiscovery : IPeripheralDiscovery
    {
    }

    /// <summary>
    /// Discovery of a barcode data decoder (an IBarcodeDataDecoder).
    /// </summary>
    public interface IBarcodeDataDecoderDiscovery : IDataDecoderDiscovery
    {
    }
}
